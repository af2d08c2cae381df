/*
 * Payload telling clients which user disconnected, with the exception message or an empty string.
 */
namespace Torrador.DeviceManager.WebHost;

public class DeviceHubClientDisconnectedMessage
{
  public string? User { get; set; }
  public string? Message { get; set; }
}
