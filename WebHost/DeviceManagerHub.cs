/*
 * A SignalR hub that relays messages between the device manager "dm" and clients "pos" and "mm",
 * identified by the lowercased "user" query parameter. Each allowed user may hold only one
 * connection at a time, tracked in a static ConnectionMapping shared by all hub instances.
 * Messages from any user other than dm go only to dm. Messages from dm go to TargetUser when it
 * holds data, and otherwise to every other connection. Disconnects follow the same routing: a
 * client's goes to dm, and dm's goes to all others.
 */
using Microsoft.AspNetCore.SignalR;
using Torrador.DeviceManager.Shared.Extensions;
using Microsoft.AspNetCore.Http;
using Torrador.DeviceManager.Enums;

namespace Torrador.DeviceManager.WebHost;

public class DeviceManagerHub : Hub
{
  /// <summary>
  /// Compared after lowercasing, so "DM" in the query is accepted as "dm".
  /// </summary>
  private static readonly string[] AllowedUsers = new[] { "dm", "pos", "mm" };
  /// <summary>
  /// Static because SignalR creates a hub instance per call, so instance fields would not keep
  /// connections.
  /// </summary>
  private static ConnectionMapping<string> _connections = new();
  private const string QueryParam_User = "user";
  private const string DeviceManager = "dm";

  public override async Task OnConnectedAsync()
  {
    var user = GetUserOrThrow(Context.GetHttpContext());

    if (!AllowedUsers.Contains(user))
    {
      // The HubException message carries only the numeric code of the HubExceptionCodes value.
      throw new HubException(((int)HubExceptionCodes.InvalidUser).ToString());
    }

    // Locking around both the check and the add stops two simultaneous connects for one user from
    // both seeing no connection. The mapping's own lock covers each call only separately.
    lock (_connections)
    {
      if (_connections.GetConnections(user).Any())
      {
        throw new HubException(((int)HubExceptionCodes.AlreadyConnected).ToString());
      }

      _connections.Add(user, Context.ConnectionId);
    }

    await base.OnConnectedAsync();
  }

  public override async Task OnDisconnectedAsync(Exception? exception)
  {
    var httpContext = Context.GetHttpContext();
    // A normal close passes a null exception, which becomes an empty message.
    var message = exception?.Message ?? string.Empty;
    var user = GetUser(httpContext);

    var clientDisconnectedMessage =
      new DeviceHubClientDisconnectedMessage { User = user, Message = message };

    if (!string.IsNullOrWhiteSpace(user))
    {
      // For a rejected duplicate connection, if this runs, its ID is not in the set, so the first
      // connection stays mapped.
      _connections.Remove(user, Context.ConnectionId);
    }

    if (user != DeviceManager)
    {
      await SendDisconnectedMessageToUserAsync(clientDisconnectedMessage, DeviceManager);
    }
    else
    {
      await Clients.Others.SendAsync("ClientDisconnectedMessage", clientDisconnectedMessage);
    }

    await base.OnDisconnectedAsync(exception);
  }

  [HubMethodName("DeviceMessage")] //send
  public async Task DeviceMessageAsync(DeviceHubMessage message)
  {
    // Stamped before routing, so every recipient sees the same relay time.
    message.RelayedDateTimeUtc = DateTime.UtcNow;
    var sender = GetUser(Context.GetHttpContext()!);
    if (sender != DeviceManager)
    {
      await SendDeviceMessageToUserAsync(message, DeviceManager);
    }
    else if (message.TargetUser!.ContainsData())
    {
      await SendDeviceMessageToUserAsync(message, message.TargetUser!);
    }
    else
    {
      await Clients.Others.SendAsync("DeviceMessage", message);
    }
  }

  public static string GetUser(HttpContext httpContext)
  {
    // A missing parameter gives an empty string, which GetUserOrThrow rejects.
    return (httpContext.Request.Query[QueryParam_User].FirstOrDefault() ?? string.Empty).ToLower();
  }

  public static string GetUserOrThrow(HttpContext httpContext)
  {
    var user = GetUser(httpContext);
    if (string.IsNullOrWhiteSpace(user))
    {
      throw new HubException("bad request - 103");
    }

    return user;
  }

  private async Task SendDeviceMessageToUserAsync(DeviceHubMessage message, string userName)
  {
    // GetConnections returns a copy, so connects or disconnects during the sends do not disturb
    // this loop.
    foreach (string connectionId in _connections.GetConnections(userName))
    {
      await Clients.Client(connectionId).SendAsync("DeviceMessage", message);
    }
  }

  private async Task SendDisconnectedMessageToUserAsync(DeviceHubClientDisconnectedMessage message, string userName)
  {
    foreach (string connectionId in _connections.GetConnections(userName))
    {
      await Clients.Client(connectionId).SendAsync("ClientDisconnectedMessage", message);
    }
  }
}
