/*
 * Sends and receives serialized Message objects over a VcCom session. Outgoing strings at least as
 * long as the configured limit are cut into MessageSlice XML pieces, each tagged with the slice
 * prefix and a shared id, and followed by an end marker. Incoming prefixed data is held in the
 * process-wide MessageSliceCache under a lock until its end marker arrives; the joined text is
 * then parsed like any other input, which may hold several message elements. InitLinkAsync must
 * run first, because sending uses the session object it creates.
 */
using Torrador.DeviceManager.Comms.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using System.Windows.Forms;
using VCCOMLib;

namespace Torrador.DeviceManager.Comms.VcCom;

public class VcComSessionCommunicator : CommunicatorBase
{
    #region Init

    public VcComSessionCommunicator(string internalName,
        string connectTo,
        Control parentForm,
        int maxMessageSize,
        string citrixServerName,
        string windowsLoginName,
        string clientPCName,
        bool retryPaymentMessage)
    {
        _citrixServerName = citrixServerName;
        _windowsLoginName = windowsLoginName;
        _clientPCName = clientPCName;
        _retryPaymentMessage = retryPaymentMessage;
        _sliceLength = maxMessageSize;
        _parentForm = parentForm;
		_communicatorStatus.ClientProgram = "CUSTOMCLIENT";
    }

    private const string CommsVersion = "1";
    #endregion

    #region Methods

    public override async Task ShutDownAsync()
    {
        // The session reference is dropped before the clients are removed; sending after this has
        // no session to call.
        _vcComSession = null;
        await _communicatorStatus.RemoveClientsAsync();
    }

    /// <summary>
    /// Send a message to the client PC
    /// </summary>
    /// <param name="message"></param>
    public override async Task SendMessageAsync(Message message, string user)
    {
        string messagestring = Message.Serialize(message);

        try
        {
            //Split up the message if the configuration wants it and the string of the message is longer than the mesage size limit of vccom.
            if ((_sliceLength <= 0) || (messagestring.Length < _sliceLength))
            {
                // A single send is used when slicing is off (limit zero or below) or the string is
                // shorter than the limit.
                await sendMessageStringAsync(messagestring);
				await OnMessageSent.InvokeAsync(this, message);
            }
            else //Slices!!
            {
                // Ceiling division: a 2500-character string with a limit of 1000 gives 2, and the
                // remainder of 500 raises it to 3 slices.
                var sliceCount = messagestring.Length / _sliceLength;
                if (messagestring.Length % _sliceLength != 0)
                { sliceCount++; }

                // One id is shared by every slice and the end marker, so the receiver can gather
                // this message's pieces from the cache.
                var messageId = Guid.NewGuid();

                for (int i = 0; i < sliceCount; i++)
                {
                    var start = i * _sliceLength;
                    var length = _sliceLength;
                    if (i == (sliceCount - 1)) //Last one.	
                    {
                        // The last slice takes whatever is left; in the 2500 example, slice index
                        // 2 starts at 2000 and has length 500.
                        length = messagestring.Length - start;
                    }
                    var content = messagestring.Substring(start, length);
                    var slice = new MessageSlice(messageId, content);
                    // The receiver strips exactly this prefix before deserializing, so the prefix
                    // and the slice XML must stay adjacent.
                    await sendMessageStringAsync(MessageSlice.SlicePrefix + MessageSlice.Serialize(slice));
                }

                //We send an end dummy object so that the other side will know we are at the end.
                var end = new MessageSlice(messageId, MessageSlice.SliceEnd);
                // The end marker carries SliceEnd as its text, which IsEndOfMessage detects on the
                // receiving side to trigger reassembly.
                await sendMessageStringAsync(MessageSlice.SlicePrefix + MessageSlice.Serialize(end));
                await OnMessageSent.InvokeAsync(this, message);
            }
        }
        catch (Exception ex)
        {
            // The error event gets the whole serialized message, then the exception is rethrown so
            // the caller also sees the failure.
            await OnErrorOccurred.InvokeAsync(this, ErrorOccurredEventArgs.Create("VCCOM_SEND", messagestring, ex));
            throw;
        }
    }
    #endregion

    #region Local Methods
    /// <summary>
    /// Actually send a string of text as a message to the Client PC.
    /// </summary>
    /// <param name="strMessage"></param>
    private async Task sendMessageStringAsync(string strMessage)
    {
        foreach (var item in _communicatorStatus.ConnectTo)
        {
            // The same string goes to every name in the status's ConnectTo list; an empty list
            // sends nothing and raises no error.
            _vcComSession.SendToName(item, strMessage);
        }
        // SendToName is called synchronously, so this await only keeps the async signature.
        await Task.CompletedTask;
    }

    #endregion

    #region Properties
    /// <summary>
    /// ConnectTo reads through this object, so replacing CommunicatorStatus through the setter also
    /// replaces the send targets.
    /// </summary>
    private CommunicatorStatus _communicatorStatus = new(EnumCommunicatorType.VcCom);
    public override CommunicatorStatus CommunicatorStatus
    {
        get => _communicatorStatus;
        set => _communicatorStatus = value;
    }

    /// <summary>
    /// Zero or a negative value turns slicing off in SendMessageAsync.
    /// </summary>
    private int _sliceLength;

    public List<string> ConnectTo => _communicatorStatus.ConnectTo;
    private VcComSessionClass _vcComSession;

    #region events
    public override event AsyncEventHandler<Message> OnMessageReceived;
    public override event AsyncEventHandler<Message> OnMessageSent;
    public override event AsyncEventHandler<ErrorOccurredEventArgs> OnErrorOccurred;

    private Control _parentForm;
    private string _citrixServerName;
    private string _windowsLoginName;
    private string _clientPCName;
    private bool _retryPaymentMessage;
    #endregion

    // Define the padlock  
    private static readonly object padlock = new();

    /// <summary>
    /// Handles received data, reassembling messages that were sent in slices.
    /// </summary>
    /// <param name="data"></param>
    private async void VcComSession_VcComReceive(string name, string id, string data)
    {
        try
        {


            if (!string.IsNullOrEmpty(data) && data.StartsWith(MessageSlice.SlicePrefix)) //For slices!
            {
                // The cache list is static and shared by all communicators, and a List<T> must not
                // be changed by two threads at once.
                lock (padlock)
                {
                    data = data[MessageSlice.SlicePrefix.Length..];
                    var slice = MessageSlice.Deserialize(data);
                    if (slice.IsEndOfMessage)
                    {
                        var message = "";
                        var toRemove = new List<MessageSlice>();

                        // Pieces are joined in cache order, which is the order Add was called;
                        // slices with other ids stay cached.
                        foreach (var item in MessageSliceCache.Instance.Slices)
                        {
                            if (item.Id.Equals(slice.Id))
                            {
                                message += item.Message;
                                toRemove.Add(item);
                            }
                        }
                        foreach (var item in toRemove)
                        {
                            MessageSliceCache.Instance.Slices.Remove(item);
                        }
                        ////End of the road.
                        data = message;
                    }
                    else
                    {
                        // A middle slice is only stored, and nothing is parsed until its end
                        // marker arrives.
                        MessageSliceCache.Instance.Slices.Add(slice);
                        return;
                    }
                }
            }

            // An end marker with no cached slices yields an empty string and stops here.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            // A string that both begins and ends with a NUL character is ignored.
            if ((data[..1] == "\0") && (data[^1..] == "\0"))
            {
                return;
            }

            if (!data.Contains("<message"))
            {
                return;
            }

            // Text before the first "<message" is dropped.
            data = data[data.IndexOf("<message", StringComparison.CurrentCultureIgnoreCase)..];
            // A last start other than index 0 means the string holds more than one message
            // element.
            if (data.LastIndexOf("<message") != 0)
            {
                while (data.Contains("<message"))
                {
                    var newMessage = "";

                    if (data.IndexOf("<message", 1) == -1)
                    {
                        newMessage = data;
                        data = "";
                    }
                    else
                    {
                        // Cuts at the next "<message" after index 0; for example, "<message
                        // a/><message b/>" yields "<message a/>", and the rest "<message b/>" is
                        // later taken whole.
                        newMessage = data[..data.IndexOf("<message", 1)];

                        data = data[newMessage.Length ..];
                    }

                    var parsedMessage = Message.Deserialize(newMessage);

                    // Messages are deserialized and delivered one at a time, in string order.
                    await MessageRecievedAsync(parsedMessage);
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
            // Reported, not rethrown: thrown from this async void handler it would reach the UI
            // thread unhandled.
            await OnErrorOccurred.InvokeAsync(this, ErrorOccurredEventArgs.Create("VCCOM_RECIEVE", data, ex));
        }

    }

    /// <summary>
    /// Opens the VcCom session and hooks its receive event. Where VcCom cannot be created it is not
    /// installed.
    /// </summary>
    private void EstablishLink()
    {
        try
        {
            _vcComSession = new VcComSessionClass();
        }
        catch (Exception)
        {
            // Any failure to create the COM object is reported as VcCom not being installed, and
            // the original exception is not kept.
            throw new VcComNotInstalledException(Strings.VcComNotFound);
        }

        // Hooking here means received data reaches the handler only after InitLinkAsync has run.
        _vcComSession.VcComReceive += VcComSession_VcComReceive;
    }

    public override async Task InitLinkAsync()
    {
        // The session has to exist before AttemptConnectAsync runs.
        EstablishLink();
        await AttemptConnectAsync();
    }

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

    public override string Version => CommsVersion;

    public override string ServerName => _citrixServerName;

    public override string WindowsLoginName => _windowsLoginName;

    public override string ClientPCName => _clientPCName;

    public override bool RetryPaymentMessage => _retryPaymentMessage;

    private void _vccomMonitor_SendToName(string fromName, string fromId, string toName, string message)
    {
		// Calls whose sender name is this client's own PC name are ignored; all others go to the
		// receive handler.
		if (fromName != _clientPCName)
		{
			if (_parentForm.InvokeRequired)
			{
				// Off the UI thread, the call is queued onto the parent control's thread with
				// BeginInvoke and does not wait for it to finish.
				_parentForm.BeginInvoke(new Action(() => VcComSession_VcComReceive(fromName, fromId, message)));
			}
			else
			{
				VcComSession_VcComReceive(fromName, fromId, message);
			}
		}
    }
}
