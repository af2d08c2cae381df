/*
 * Communicator kinds; CommunicatorStatus fixes one at construction only.
 */
namespace Torrador.DeviceManager.Comms;

public enum EnumCommunicatorType
{
    VcCom,
    WebSocket
}
