/*
 * Defines two fixed numeric codes, 101 and 102, for hub error conditions.
 */
namespace Torrador.DeviceManager.Enums;

public enum HubExceptionCodes
{
    InvalidUser = 101,
    AlreadyConnected = 102
}
