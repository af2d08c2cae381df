/*
 * Event data carrying the exception text when sending a hub message fails.
 */
namespace Torrador.DeviceManager.Comms.WebSockets;

public class DeviceHubMessageSendErrorEventArgs
{
    public string? Message { get; set; }
    public DeviceHubMessageSendErrorEventArgs(string message)
    {
        Message = message;
    }
}
