/*
 * Event data passing one received hub message, timestamps included, to OnHubMessageRecieved
 * subscribers.
 */
namespace Torrador.DeviceManager.Comms.WebSockets;

public class DeviceHubMessageRecievedEventArgs
{
    public DeviceHubMessage? Message { get; set; }

    public DeviceHubMessageRecievedEventArgs(DeviceHubMessage hubMessage)
    {
        Message = hubMessage;
    }
}
