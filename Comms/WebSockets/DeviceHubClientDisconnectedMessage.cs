/*
 * Payload of the hub's "ClientDisconnectedMessage" call, naming the user who left.
 */
namespace Torrador.DeviceManager.Comms.WebSockets;

public class DeviceHubClientDisconnectedMessage
{
    public string? User { get; set; }
    public string? Message { get; set; }
}
