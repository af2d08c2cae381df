/*
 * Abstract base for a message link between programs. Incoming messages enter through
 * MessageRecievedAsync, which runs the connect handshake for CONNECT and CONNECTACKNOWLEDGE and
 * then passes every message on to OnMessageReceivedAsync. Subclasses supply the transport through
 * SendMessageAsync, InitLinkAsync and ShutDownAsync. AttemptConnectAsync sends CONNECT with
 * identity parameters. A receiving peer registers the sender's program name on the shared
 * CommunicatorStatus and answers with an acknowledgement.
 */
using Torrador.DeviceManager.Comms.Models;
using Torrador.DeviceManager.Shared.Extensions;
using Microsoft.VisualStudio.Threading;
using static Torrador.DeviceManager.Comms.Models.MessageConstants;

namespace Torrador.DeviceManager.Comms;

public abstract class CommunicatorBase
{
    #region "Events"

    public abstract event AsyncEventHandler<Message>? OnMessageReceived;
    public abstract event AsyncEventHandler<Message>? OnMessageSent;
    public abstract event AsyncEventHandler<ErrorOccurredEventArgs>? OnErrorOccurred;

    public abstract Task OnMessageReceivedAsync(Message message);
    public abstract Task OnMessageSentAsync(Message message);
    public abstract Task OnErrorOccurredAsync(string errorType, string data, Exception error);

    #endregion

    #region "Properties"
    public abstract string Version { get;  }
    public abstract string ServerName { get; }
    public abstract string WindowsLoginName { get; }
    public abstract string ClientPCName { get; }
    public abstract bool RetryPaymentMessage { get; }
    /// <summary>
    /// Must return an instance before ConnectReceivedAsync or AttemptConnectAsync runs, since both
    /// read ClientProgram from it.
    /// </summary>
    public abstract CommunicatorStatus CommunicatorStatus { get; set; }
    #endregion

    #region "Methods"
    /// <summary>
    /// The handshake handlers run before OnMessageReceivedAsync, so subscribers see the client list
    /// already updated and the ack already sent; as both share one try, a handler failure skips
    /// OnMessageReceivedAsync for that message.
    /// </summary>
    public async Task MessageRecievedAsync(Message message)
    {
        try
        {
            switch (message.Subject)
            {
                case MSG_CONNECT:
                    {
                        await ConnectReceivedAsync(message);
                        break;
                    }

                case MSG_CONNECT_ACK:
                    {
                        await ConnectReceivedAckAsync(message);
                        break;
                    }
            }

            await OnMessageReceivedAsync(message);
        }
        catch (Exception ex)
        {
            // Reported, not rethrown; when an inner exception exists only it is passed on, so an
            // outer exception wrapping one with message "X" yields data "X" and the inner
            // exception as error.
            await OnErrorOccurredAsync("MessageRecievedAsync", ex.InnerException == null? ex.Message : ex.InnerException.Message, ex.InnerException ?? ex);
        }
    }

    public virtual async Task ConnectReceivedAsync(Message message)
    {
        //Register Client PC
        string? sourceApp = message.GetParameterValueOrNull(PARAM_PROGRAMNAME);

        // Only a name that ContainsData accepts is registered; otherwise the list is unchanged but
        // the ack below is still sent, with a null user.
        if (sourceApp.ContainsData())
        {
            await CommunicatorStatus.AddClientAsync(sourceApp);
        }

        // Only CONNECT is answered, so calling this with an ack sends nothing back and peers
        // cannot bounce acks.
        if (message.Subject == MSG_CONNECT)
        {
            //Return a response...
            Message response = new Message(DEVICE_NONE, MSG_CONNECT_ACK);
            response.MessageParameters.Add(new MessageParameter(PARAM_VERSION, this.Version));
            response.MessageParameters.Add(new MessageParameter(PARAM_PROGRAMNAME, CommunicatorStatus.ClientProgram));
            await SendMessageAsync(response, sourceApp);
        }
    }

    public virtual Task ConnectReceivedAckAsync(Message message)
    {
        return Task.CompletedTask;
    }

    public abstract Task SendMessageAsync(Message message, string user);

    public abstract Task InitLinkAsync();

    public abstract Task ShutDownAsync();

    public virtual async Task AttemptConnectAsync()
    {
        Message connectMessage = new Message(DEVICE_NONE, MSG_CONNECT);
        connectMessage.MessageParameters.Add(new MessageParameter(PARAM_VERSION, this.Version));
        connectMessage.MessageParameters.Add(new MessageParameter(PARAM_PROGRAMNAME, CommunicatorStatus.ClientProgram));
        connectMessage.MessageParameters.Add(new MessageParameter(PARAM_SERVERNAME, this.ServerName));
        connectMessage.MessageParameters.Add(new MessageParameter(PARAM_WINLOGINNAME, this.WindowsLoginName));
        connectMessage.MessageParameters.Add(new MessageParameter(PARAM_LOCALPCNAME, this.ClientPCName));
        // Convert.ToString on a bool gives "True" or "False".
        connectMessage.MessageParameters.Add(new MessageParameter(PARAM_RETRYPAYMENTMSG, Convert.ToString(this.RetryPaymentMessage)));
        await SendMessageAsync(connectMessage, null!);
    }
    #endregion
}
