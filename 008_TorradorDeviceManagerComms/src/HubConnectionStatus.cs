namespace Torrador.DeviceManager.Comms;
/// <summary>
/// Numbered from 1, so a default of 0 matches no named status.
/// </summary>
public enum HubConnectionStatus
{
    HubConnected = 1,
    HubDisconnected = 2,
    HubReconnecting = 3
}
