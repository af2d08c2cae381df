/*
 * Numbered from 1, so a default value 0 matches no member.
 */
namespace Torrador.DeviceManager.Comms;
public enum HubConnectionStatus
{
    Connected = 1,
    Disconnected = 2,
    Reconnecting = 3
}
