/*
 * Envelope sent and received under the hub method "DeviceMessage": sender and target user names,
 * send and receipt times, and the text body.
 */
using System;

namespace Torrador.DeviceManager.Comms.WebSockets;


public class DeviceHubMessage
{
    public string? SenderUser { get; set; }
    public string? TargetUser { get; set; }
    public DateTime SenderDateTimeUtc { get; set; }
    public DateTime? RelayedDateTimeUtc { get; set; }
    /// <summary>
    /// Stamped with the local UTC time when WebSocketClient receives the message.
    /// </summary>
    public DateTime? RecievedDateTimeUtc { get; set; }

    public string? Message { get; set; }
}
