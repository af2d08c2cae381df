/*
 * Implements CommunicatorBase by exchanging serialized Message objects over a WebSocketClient hub
 * connection. InitLinkAsync shuts down any existing client, builds a new one wired to
 * status-updating handlers, connects, and sends a CONNECT handshake. A peer answers CONNECT with
 * CONNECTACKNOWLEDGE, and both sides add each other's program name to CommunicatorStatus. Incoming
 * text is split at each "<message" into separate XML fragments, deserialized and passed to
 * MessageRecievedAsync. Hub connection state changes are mirrored into CommunicatorStatus, and a
 * reconnect sends the handshake again.
 */
using Microsoft.VisualStudio.Threading;
using Torrador.DeviceManager.Comms.Models;
using Torrador.DeviceManager.Shared.Extensions;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Comms.WebSockets;
public class WebSocketCommunicator : CommunicatorBase
{

    #region Local Variables
    private readonly string _deviceManagerVersionString;
    /// <summary>
    /// Holds the list of connected client programs and the hub connection state; its ClientProgram,
    /// set from internalName, is also this side's hub user name.
    /// </summary>
    private CommunicatorStatus _communicatorStatus = new CommunicatorStatus(EnumCommunicatorType.WebSocket);
    private WebSocketClient? _client;
    private string? _windowsLoginName;
    private string? _clientPCName;
    private string _url;
    private readonly ITorradorDeviceService _torradorDeviceService;
    private readonly Guid _clientPCLocationGuid;
    #endregion
    #region Events


    public override event AsyncEventHandler<Message> OnMessageReceived;
    public override event AsyncEventHandler<Message> OnMessageSent;
    public override event AsyncEventHandler<ErrorOccurredEventArgs> OnErrorOccurred;
    public event AsyncEventHandler<DeviceHubMessageRecievedEventArgs> OnHubMessageRecieved;
    #endregion

    #region Constructor
    public WebSocketCommunicator(string internalName, string connectTo, string? windowsLoginName, string? clientPCName,Guid clientPCLocationGuid, ITorradorDeviceService torradorDeviceService, string versionNoString)
    {
        _windowsLoginName = windowsLoginName;
        _clientPCName = clientPCName;
        _communicatorStatus.ClientProgram = internalName;
        _url = connectTo;
        _torradorDeviceService = torradorDeviceService;
        _clientPCLocationGuid = clientPCLocationGuid;

        _deviceManagerVersionString = versionNoString;
    }
    #endregion

    public override string Version
    {
        get
        {
            return _deviceManagerVersionString;

        }
    }


    public override string ServerName
    {
        get
        {
            // Sent as SERVERNAME in the CONNECT handshake; this communicator has no server name to
            // report.
            return "NOT SUPPROTED";
        }
    }

    public override string? WindowsLoginName
    {
        get
        {
            return _windowsLoginName;
        }
    }

    public override string? ClientPCName
    {
        get
        {
            return _clientPCName;
        }
    }

    public override bool RetryPaymentMessage
    {
        get
        {
            // Sent in the handshake as RETRYPAYMENTMSG, where Convert.ToString turns false into
            // "False".
            return false;
        }
    }


    #region ShutDown
    /// <summary>
    /// Disposes the connection before clearing the known clients and unhooking handlers; _client is
    /// used without a null check, so a link must already have been established, as InitLinkAsync
    /// ensures.
    /// </summary>
    public override async Task ShutDownAsync()
    {
        await _client.EndAsync();
        await _communicatorStatus.RemoveClientsAsync();

        _client.OnHubMessageRecieved -= _client_OnHubMessageRecievedAsync;
        _client.OnHubConnectionDisconnected -= OnHubConnectionClosedAsync;
        _client.OnHubConnectionConnected -= OnHubConnectionConnectedAsync;
        _client.OnHubConnectionReconnecting -= OnHubConnectionReconnectingAsync;
        _client.OnHubConnectionReconnected -= _client_OnHubConnectionReconnectedAsync;
        _client.OnOtherClientDisconnected -= _client_OnOtherClientDisconnectedAsync;

    }

   
    #endregion

    #region Message
    /// <summary>
    /// OnMessageSent fires only after the hub send completes. Any failure, including a hub that is
    /// not connected, is reported through OnErrorOccurred with the serialized text and then
    /// rethrown.
    /// </summary>
    public override async Task SendMessageAsync(Message message, string? user)
    {
        var messagestring = Message.Serialize(message);

        try
        {
            await sendMessageStringAsync(messagestring, user);
            await OnMessageSent.InvokeAsync(this, message);
        }
        catch (Exception ex)
        {
            await OnErrorOccurred.InvokeAsync(this, ErrorOccurredEventArgs.Create("WebSocket", messagestring, ex));
            throw;
        }
    }

    #endregion

    /// <summary>
    /// Announces this program to every peer on the hub: the null user sends with no target, unlike
    /// the acknowledgement, which is addressed to one program.
    /// </summary>
    public override async Task AttemptConnectAsync()
    {
        Message message = new(MessageConstants.DEVICE_NONE, "CONNECT");
        message.MessageParameters.Add(new("COMMSVERSION", Version));
        message.MessageParameters.Add(new("PROGRAMNAME", CommunicatorStatus.ClientProgram));
        message.MessageParameters.Add(new("SERVERNAME", ServerName));
        message.MessageParameters.Add(new("WINLOGINNAME", WindowsLoginName));
        message.MessageParameters.Add(new("LOCALPCNAME", ClientPCName));
        message.MessageParameters.Add(new("RETRYPAYMENTMSG", Convert.ToString(RetryPaymentMessage)));
        message.MessageParameters.Add(new("CLIENTPCLOCATIONGUID", Convert.ToString(_clientPCLocationGuid)));

        await SendMessageAsync(message, null);
    }

    public override async Task ConnectReceivedAsync(Message message)
    {
        // Any message carrying PROGRAMNAME registers its sender, but only a CONNECT gets a reply.
        // The reply is addressed to that program name, which works because each side's hub user
        // name is its ClientProgram.
        var sourceApp = message.GetParameterValueOrNull("PROGRAMNAME");
        if (sourceApp.ContainsData())
        {
            await CommunicatorStatus.AddClientAsync(sourceApp);
        }

        if (message.Subject == "CONNECT")
        {
            Message connectAcknowledge = new(MessageConstants.DEVICE_NONE, "CONNECTACKNOWLEDGE");
            connectAcknowledge.MessageParameters.Add(new("COMMSVERSION", Version));
            connectAcknowledge.MessageParameters.Add(new("PROGRAMNAME", CommunicatorStatus.ClientProgram));
            connectAcknowledge.MessageParameters.Add(new("CLIENTPCLOCATIONGUID", Convert.ToString(_clientPCLocationGuid)));

            // If the CONNECT had no PROGRAMNAME, sourceApp is null and the acknowledgement is sent
            // without a target user.
            await SendMessageAsync(connectAcknowledge, sourceApp);
        }
    }

    public override async Task ConnectReceivedAckAsync(Message message)
    {
        // Records the peer that answered this side's CONNECT.
        var programName = message.MessageParameters["PROGRAMNAME"].Value;
        if (programName.ContainsData())
        {
            await CommunicatorStatus.AddClientAsync(programName);
        }
    }

    #region Send Message String Helper Function
    /// <summary>
    /// Throws if the hub connection is not in the Connected state, so SendMessageAsync reports the
    /// message as failed rather than sent.
    /// </summary>
    async Task sendMessageStringAsync(string strMessage, string? user)
    {
        await _client.SendMessageAsync(strMessage, user);
    }

    #endregion

    #region CommunicatorStatus

    public override CommunicatorStatus CommunicatorStatus
    {
        get
        {
            return _communicatorStatus;
        }
        set
        {
            _communicatorStatus = value;
        }
    }

    public List<string> ConnectTo
    {
        get
        {
            return _communicatorStatus.ConnectTo;
        }



    }
    #endregion

    #region Establish Link

    /// <summary>
    /// The hub user name is this program's name. Handlers are attached before ConnectAsync so that
    /// its connected event already updates the status. Connection failures are rethrown as a plain
    /// Exception that keeps only the original message text, with HttpRequestException given its own
    /// wording.
    /// </summary>
    private async Task EstablishLinkAsync()
    {
        try
        {
            _client = new WebSocketClient(_torradorDeviceService, _communicatorStatus.ClientProgram);
            _client.OnHubMessageRecieved += _client_OnHubMessageRecievedAsync;
            _client.OnHubConnectionDisconnected += OnHubConnectionClosedAsync;
            _client.OnHubConnectionConnected += OnHubConnectionConnectedAsync;
            _client.OnHubConnectionReconnecting += OnHubConnectionReconnectingAsync;
            _client.OnHubConnectionReconnected += _client_OnHubConnectionReconnectedAsync;
            _client.OnOtherClientDisconnected += _client_OnOtherClientDisconnectedAsync;

            await _client.ConnectAsync(_url);

        }
        catch (HttpRequestException hre)
        {
            throw new Exception("web socket listener might not be running. Error: " + hre.Message);
        }
        catch (Exception ex)
        {
            throw new Exception("Could not connect with web socket listener. " + ex.Message);
        }

        // Text parsing is hooked up only after ConnectAsync returns without an error.
        _client.OnMessageRecieved += _client_OnMessageRecievedAsync;

    }

    private async Task _client_OnHubMessageRecievedAsync(object? sender, DeviceHubMessageRecievedEventArgs args)
    {
        // Raised through the event itself, so subscribers added after the link are reached too.
        await OnHubMessageRecieved.InvokeAsync(sender, args);
    }

    /// <summary>
    /// After an automatic reconnect the status goes back to Connected and CONNECT is sent again so
    /// that peers register this program again.
    /// </summary>
    private async Task _client_OnHubConnectionReconnectedAsync(object? sender, EventArgs args)
    {
        await _communicatorStatus.SetConnectionStatusAsync(HubConnectionStatus.Connected);
        await AttemptConnectAsync();
    }



    /// <summary>
    /// Messages without a user name are ignored; otherwise that user is removed from the client
    /// list, matching how peers are added under their program names.
    /// </summary>
    private async Task _client_OnOtherClientDisconnectedAsync(object sender, DeviceHubClientDisconnectedMessage? message)
    {
        if (message == null || message.User == null)
        {
            return;
        }
        await this.CommunicatorStatus.RemoveClientAsync(message.User);
    }

    /// <summary>
    /// This handler and the two below only mirror the hub connection state into CommunicatorStatus.
    /// </summary>
    private async Task OnHubConnectionReconnectingAsync(object? sender, string args)
    {
        await _communicatorStatus.SetConnectionStatusAsync(HubConnectionStatus.Reconnecting);
    }

    private async Task OnHubConnectionConnectedAsync(object? sender, EventArgs args)
    {
        await _communicatorStatus.SetConnectionStatusAsync(HubConnectionStatus.Connected);
    }

    private async Task OnHubConnectionClosedAsync(object? sender, string args)
    {
        await _communicatorStatus.SetConnectionStatusAsync(HubConnectionStatus.Disconnected);
    }





    #endregion

    #region MessageReceived

    /// <summary>
    /// Parses one hub text body that may hold several concatenated XML messages. Example:
    /// "&lt;message a/&gt;&lt;message b/&gt;" has its last "&lt;message" past position 0, so the
    /// loop runs: the first pass takes the 12 characters before the second "&lt;message" and
    /// deserializes them, and the second pass finds no later "&lt;message" and takes the rest,
    /// leaving data empty.
    /// </summary>
    private async Task _client_OnMessageRecievedAsync(object sender, WebSocketMessageRecievedEventArgs e)
    {
        var data = e.MessageString;
        try
        {
            if (data.Length == 0) return;
            // A body that starts and ends with a NUL character is treated as an acknowledgement
            // and dropped.
            if (data.Substring(0, 1) == "\0" && data.Substring(data.Length - 1) == "\0") return; // ignore ACKs

            if (!data.Contains("<message")) return;

            // Text before the first "<message" is discarded.
            data = data.Substring(data.IndexOf("<message", StringComparison.CurrentCultureIgnoreCase));

            // A last index of 0 means a single message starting at the beginning, handled in the
            // else branch.
            if (data.LastIndexOf("<message") != 0)
            {
                while (data.Contains("<message"))
                {
                    var messageXml = "";
                    if (data.IndexOf("<message", 1) == -1)
                    {
                        messageXml = data;
                        data = "";
                    }
                    else
                    {
                        messageXml = data.Substring(0, data.IndexOf("<message", 1));
                        data = data.Substring(messageXml.Length);
                    }

                    var message = Message.Deserialize(messageXml);
                    await MessageRecievedAsync(message);
                }
            }
            else
            {
                var message = Message.Deserialize(data);
                await MessageRecievedAsync(message);
            }
        }
        catch (Exception ex)
        {
            // By this point data holds whatever the parsing above left, which after a split is the
            // text following the current fragment; the exception is then rethrown to the hub
            // callback.
            await OnErrorOccurred.InvokeAsync(this, ErrorOccurredEventArgs.Create("WebSockets", data, ex));
            throw;
        }


    }

    #endregion

    /// <summary>
    /// A repeat call tears down the old client first, so only one set of handlers stays attached.
    /// The handshake is sent only after the link connects.
    /// </summary>
    public override async Task InitLinkAsync()
    {
        if (_client != null)
        {
            await ShutDownAsync();
        }
        await EstablishLinkAsync();
        await AttemptConnectAsync();
    }

    #region Event Raisers
    /// <summary>
    /// These raisers let callers outside this class fire the same events that this class raises
    /// internally.
    /// </summary>
    public override async Task OnMessageReceivedAsync(Message message)
    {
        await OnMessageReceived.InvokeAsync(this, message);
    }

    public override async Task OnMessageSentAsync(Message message)
    {
        await OnMessageSent.InvokeAsync(this, message);
    }

    public override async Task OnErrorOccurredAsync(string errorType, string data, Exception error)
    {
        await OnErrorOccurred.InvokeAsync(this, ErrorOccurredEventArgs.Create(errorType, data, error));
    }
    #endregion

    public ITorradorDeviceService TorradorDeviceService => _torradorDeviceService;
}
