/*
 * A message relayed by the hub. The hub stamps RelayedDateTimeUtc on receipt and reads TargetUser
 * only when the sender is dm.
 */
using System.Text.Json.Serialization;

namespace Torrador.DeviceManager.WebHost;

public class DeviceHubMessage
{
  public string? SenderWorkstation { get; set; }
  public string? SenderUser { get; set; }
  public string? TargetUser { get; set; }

  public DateTime SenderDateTimeUtc { get; set; }

  public DateTime? RelayedDateTimeUtc { get; set; }

  public string? Message { get; set; }
}
