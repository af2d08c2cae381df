/*
 * Connects to the SignalR hub path hubs/devicemanager with this client's user name in the query
 * string, reconnecting on the RetryPolicyLoop schedule, and re-raises hub activity as async events
 * for its owner. ConnectAsync stops and unhooks any earlier connection, builds and starts a new
 * one, raises the connected event, and then registers handlers for the "DeviceMessage" and
 * "ClientDisconnectedMessage" hub calls. SendMessageAsync wraps text in a DeviceHubMessage stamped
 * with sender and time. EndAsync disposes the connection.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.VisualStudio.Threading;
using Torrador.DeviceManager.Shared.TorradorDevice;
using Microsoft.Extensions.DependencyInjection;

namespace Torrador.DeviceManager.Comms.WebSockets;

/// <summary>
/// Wraps one SignalR hub connection and turns its callbacks into async events; ConnectAsync must
/// run before any send, since it uses the connection without a null check.
/// </summary>
internal class WebSocketClient
{

    private readonly string _hubUserName;

    /// <summary>
    /// Filled from the device registration on each connect and passed as the sender argument of
    /// OnHubMessageRecieved in place of this client.
    /// </summary>
    private Guid _workstation;

    #region Events
    public event AsyncEventHandler<WebSocketMessageRecievedEventArgs> OnMessageRecieved;
    public event AsyncEventHandler<DeviceHubMessageRecievedEventArgs> OnHubMessageRecieved;
    public event AsyncEventHandler<DeviceHubMessageSendErrorEventArgs> OnHubMessageSendError;
    public event AsyncEventHandler<string> OnHubConnectionDisconnected;
    public event AsyncEventHandler OnHubConnectionConnected;
    public event AsyncEventHandler<string> OnHubConnectionReconnecting;
    public event AsyncEventHandler OnHubConnectionReconnected;
    public event AsyncEventHandler<DeviceHubClientDisconnectedMessage> OnOtherClientDisconnected;


    #endregion

    #region Constructor
    internal WebSocketClient(ITorradorDeviceService torradorDeviceService, string hubUserName)
    {
        _torradorDeviceService = torradorDeviceService;
        _hubUserName = hubUserName;
    }


    #endregion

    public async Task ConnectAsync(string url)
    {
        // Throws when the device has no registration; reading WorkstationLocationGuid.Value also
        // throws if that guid is null, so no connection is attempted in either case.
        var torradorDeviceRegistration = _torradorDeviceService.GetRegisterationInfoOrThrow();


        string hubPath = "hubs/devicemanager?user={0}";
        _workstation = torradorDeviceRegistration.WorkstationLocationGuid.Value;

        // Example: a user name of POS gives the relative path hubs/devicemanager?user=POS.
        hubPath = string.Format(hubPath, _hubUserName);

        Uri? hubUri = null;
        // The path resolves against url by standard Uri rules: a base ending in a slash keeps its
        // last segment, otherwise that segment is replaced.
        if (!Uri.TryCreate(new Uri(url), hubPath, out hubUri))
        {
            throw new InvalidOperationException("Unable to create HubUrl " + url);
        }

        // A repeat connect on the same instance stops the old connection and removes its handlers,
        // so callbacks from the old connection no longer raise this client's events.
        if (_client != null)
        {
            if (_client.State != HubConnectionState.Disconnected)
            {
                await _client.StopAsync();
            }
            _client.Closed -= _client_ClosedAsync;
            _client.Reconnecting -= _client_ReconnectingAsync;
            _client.Reconnected -= _client_ReconnectedAsync;


        }

        _client = new HubConnectionBuilder()
            .WithUrl(hubUri.ToString())
            .WithAutomaticReconnect(new RetryPolicyLoop())
            .AddJsonProtocol()
            .Build();

        _client.Closed += _client_ClosedAsync;
        _client.Reconnecting += _client_ReconnectingAsync;
        _client.Reconnected += _client_ReconnectedAsync;


        // If StartAsync throws, the connected event below is not raised and no message handlers
        // are registered.
        await _client.StartAsync();



        // Subscribers to the connected event run before the hub message handlers below are
        // registered.
        await OnHubConnectionConnected.InvokeAsync(this, new EventArgs());


        _client.On<DeviceHubMessage>("DeviceMessage", async (DeviceHubMessage deviceMessage) =>
        {
            // Receipt time is set here before subscribers see the message; the full envelope goes
            // to OnHubMessageRecieved first, then only its text body to OnMessageRecieved.
            deviceMessage.RecievedDateTimeUtc = DateTime.UtcNow;
            await OnHubMessageRecieved.InvokeAsync(_workstation, new DeviceHubMessageRecievedEventArgs(deviceMessage));
            await OnMessageRecieved.InvokeAsync(this, new WebSocketMessageRecievedEventArgs(deviceMessage.Message));


        });

        _client.On<DeviceHubClientDisconnectedMessage>("ClientDisconnectedMessage", async (DeviceHubClientDisconnectedMessage message) =>
        {
            await OnOtherClientDisconnected.InvokeAsync(this, message);
        });

    }

    private async Task _client_ReconnectedAsync(string? arg)
    {
        await OnHubConnectionReconnected.InvokeAsync(this, EventArgs.Empty);
    }

    /// <summary>
    /// When reconnecting begins without an exception, subscribers receive an empty string rather
    /// than null.
    /// </summary>
    private async Task _client_ReconnectingAsync(Exception? arg)
    {
        await OnHubConnectionReconnecting.InvokeAsync(this, arg?.Message ?? string.Empty);
    }

    /// <summary>
    /// A close with no exception is reported to subscribers as an empty string.
    /// </summary>
    private async Task _client_ClosedAsync(Exception? arg)
    {
        await OnHubConnectionDisconnected.InvokeAsync(this, arg?.Message ?? string.Empty);
    }


    public async Task SendMessageAsync(string message)
    {
        // A null target user leaves TargetUser unset in the sent envelope.
        await SendMessageAsync(message, null);
    }

    public async Task SendMessageAsync(string message, string? targetUser)
    {
        // Sends while not connected throw, so the caller does not count the message as sent.
        if (_client.State == HubConnectionState.Connected)
        {
            try
            {
                var deviceMessage = new DeviceHubMessage
                {
                    Message = message,
                    SenderDateTimeUtc = DateTime.UtcNow,
                    SenderUser = _hubUserName,
                    TargetUser = targetUser
                };

                // A send failure is reported through OnHubMessageSendError and then rethrown, so
                // the caller sees it.
                await _client.SendAsync("DeviceMessage", deviceMessage);
            }
            catch (Exception ex)
            {
                await OnHubMessageSendError.InvokeAsync(this, new DeviceHubMessageSendErrorEventArgs(ex.Message));
                throw;
            }
        }
        else
        {
            throw new InvalidOperationException("Hub connection is " + _client.State);
        }


    }

    public async Task EndAsync()
    {
        // A first connect that failed before the connection was built leaves nothing to dispose.
        if (_client != null)
        {
            await _client.DisposeAsync();
        }
    }

    #region Local Variables

    /// <summary>
    /// Null until the first ConnectAsync builds a connection; each later connect replaces it.
    /// </summary>
    private HubConnection? _client;

    private readonly ITorradorDeviceService? _torradorDeviceService;


    #endregion
}
