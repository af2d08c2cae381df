/*
 * Link states numbered from zero, so the default value is Unknown.
 */
namespace Torrador.DeviceManager.Comms;

public enum ConnectionStatus
{
    Unknown,
    Connected,
    Disconnected,
    Initialising,
    Terminating,
    AttemptingToConnect,
    HubConnected,
    HubDisconnected,
    HubReconnecting,

    Paired
}
