/*
 * Event data holding the text body of a received hub message, before it is parsed.
 */
namespace Torrador.DeviceManager.Comms.WebSockets;

internal class WebSocketMessageRecievedEventArgs
{
    public string MessageString { get; set; }
    public WebSocketMessageRecievedEventArgs(string messageString)
    {
        MessageString = messageString;
    }
}
