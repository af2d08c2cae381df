using Microsoft.VisualStudio.Threading;
using Torrador.DeviceManager.Comms;
using Torrador.DeviceManager.Comms.Models;

namespace Torrador.DeviceManager.Tests;

public class CommsTests
{
    /// <summary>
    /// A link that keeps what it sends.
    /// </summary>
    private class RecordingCommunicator : CommunicatorBase
    {
        public readonly List<(Message Message, string User)> Sent = new();
        public readonly List<Message> Received = new();
        public readonly List<ErrorOccurredEventArgs> Errors = new();

        public override event AsyncEventHandler<Message>? OnMessageReceived;
        public override event AsyncEventHandler<Message>? OnMessageSent;
        public override event AsyncEventHandler<ErrorOccurredEventArgs>? OnErrorOccurred;
        public override Task OnMessageReceivedAsync(Message message) { Received.Add(message); return Task.CompletedTask; }
        public override Task OnMessageSentAsync(Message message) => Task.CompletedTask;
        public override Task OnErrorOccurredAsync(string errorType, string data, Exception error) { Errors.Add(new ErrorOccurredEventArgs(errorType, data, error)); return Task.CompletedTask; }
        public override string Version => "2.0";
        public override string ServerName => "server";
        public override string WindowsLoginName => "login";
        public override string ClientPCName => "pc";
        /// <summary>
        /// The test's own connect sends this as "True", bool's ToString form.
        /// </summary>
        public override bool RetryPaymentMessage => true;
        /// <summary>
        /// ClientProgram is the name the connect acknowledgement carries back.
        /// </summary>
        public override CommunicatorStatus CommunicatorStatus { get; set; } = new(EnumCommunicatorType.WebSocket) { ClientProgram = "dm" };
        public override Task SendMessageAsync(Message message, string user) { Sent.Add((message, user)); return Task.CompletedTask; }
        public override Task InitLinkAsync() => Task.CompletedTask;
        public override Task ShutDownAsync() => Task.CompletedTask;
    }

    [Fact]
    public void Message_serializes_without_declaration_and_reads_back()
    {
        var message = new Message(7, "PRINTRECEIPT");
        // Angle brackets, an ampersand and a non-ASCII pound sign test the escaping on the round
        // trip.
        message.AddParameter("RECEIPTTEXT", "Total <£5> & done");

        var xml = Message.Serialize(message);
        var back = Message.Deserialize(xml);

        Assert.DoesNotContain("<?xml", xml);
        Assert.Equal((7, "PRINTRECEIPT", message.MsgId), (back.DeviceId, back.Subject, back.MsgId));
        Assert.Equal("Total <£5> & done", back.GetParameterValueOrNull("RECEIPTTEXT"));
        Assert.Null(back.GetParameterValueOrNull("MISSING"));
        // The parameter indexer gives null for a missing name rather than throwing.
        Assert.Null(back.MessageParameters["MISSING"]);
    }

    [Fact]
    public async Task Connect_registers_the_peer_and_is_answered_with_an_acknowledgement_to_it()
    {
        var link = new RecordingCommunicator();
        var added = new List<string?>();
        link.CommunicatorStatus.OnClientAdded += (s, c) => { added.Add(c); return Task.CompletedTask; };
        var connect = new Message(MessageConstants.DEVICE_NONE, MessageConstants.MSG_CONNECT);
        connect.AddParameter(MessageConstants.PARAM_PROGRAMNAME, "pos");

        // A CONNECT is answered with a CONNECT_ACK addressed to the sender's program name, and the
        // peer is added. The message is then passed on to OnMessageReceivedAsync.
        await link.MessageRecievedAsync(connect);

        var (ack, user) = Assert.Single(link.Sent);
        Assert.Equal((MessageConstants.MSG_CONNECT_ACK, "pos"), (ack.Subject, user));
        Assert.Equal("dm", ack.GetParameterValueOrNull(MessageConstants.PARAM_PROGRAMNAME));
        Assert.Equal(new[] { "pos" }, added);
        Assert.Same(connect, Assert.Single(link.Received));
    }

    [Fact]
    public async Task Acknowledgement_registers_the_peer_without_a_reply_and_the_own_connect_carries_the_link_details()
    {
        var link = new RecordingCommunicator();
        var ack = new Message(MessageConstants.DEVICE_NONE, MessageConstants.MSG_CONNECT_ACK);
        ack.AddParameter(MessageConstants.PARAM_PROGRAMNAME, "pos");

        await link.ConnectReceivedAsync(ack);
        // The test's own connect goes to no particular user (null).
        await link.AttemptConnectAsync();

        Assert.Equal(new[] { "pos" }, link.CommunicatorStatus.ConnectTo);
        var (connect, user) = Assert.Single(link.Sent);
        Assert.Equal(MessageConstants.MSG_CONNECT, connect.Subject);
        Assert.Null(user);
        Assert.Equal("True", connect.GetParameterValueOrNull(MessageConstants.PARAM_RETRYPAYMENTMSG));
    }

    [Fact]
    public async Task A_failing_handler_is_reported_as_an_error_not_thrown()
    {
        var link = new RecordingCommunicator();
        // When a handler throws, the error records the method name and the exception message, and
        // the message is not passed on.
        link.CommunicatorStatus.OnClientAdded += (s, c) => throw new InvalidOperationException("no room");
        var connect = new Message(MessageConstants.DEVICE_NONE, MessageConstants.MSG_CONNECT);
        connect.AddParameter(MessageConstants.PARAM_PROGRAMNAME, "pos");

        await link.MessageRecievedAsync(connect);

        var error = Assert.Single(link.Errors);
        Assert.Equal(("MessageRecievedAsync", "no room"), (error.ErrorType, error.Data));
        Assert.IsType<InvalidOperationException>(error.Error);
        Assert.Empty(link.Received);
    }

    [Fact]
    public async Task Status_raises_its_events_only_on_change()
    {
        var status = new CommunicatorStatus(EnumCommunicatorType.VcCom);
        var changes = new List<HubConnectionStatus>();
        status.OnConnectionStatusChanged += (s, c) => { changes.Add(c); return Task.CompletedTask; };

        // The status starts Disconnected, so of these three calls only the first Connected is a
        // change.
        await status.SetConnectionStatusAsync(HubConnectionStatus.Disconnected);
        await status.SetConnectionStatusAsync(HubConnectionStatus.Connected);
        await status.SetConnectionStatusAsync(HubConnectionStatus.Connected);
        await status.AddClientAsync("pos");
        await status.AddClientAsync("mm");
        // Adding and removing clients changes ConnectTo only; the connection-status event does not
        // fire for them.
        await status.RemoveClientsAsync();

        Assert.Equal(HubConnectionStatus.Connected, Assert.Single(changes));
        Assert.Empty(status.ConnectTo);
    }
}
