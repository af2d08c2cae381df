using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Torrador.DeviceManager.Comms;
using Torrador.DeviceManager.Comms.Models;
using Torrador.DeviceManager.Comms.VcCom;

namespace Torrador.DeviceManager.Tests;

public class VcComLinkTests
{
    /// <summary>
    /// The limit is small so that the receipt below has to be sent in slices.
    /// </summary>
    private const int MaxMessageSize = 200;

    private static string Frame(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// The payload is the third space-separated field of a SEND line, base64 over UTF-8.
    /// </summary>
    private static string Unframe(string line) => Encoding.UTF8.GetString(Convert.FromBase64String(line.Split(' ')[2]));

    [Fact]
    public async Task A_large_message_goes_out_in_slices_that_the_receiving_side_joins_back()
    {
        // Port 0 picks a free port. The variable must point at it before InitLinkAsync, which
        // connects to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable(VCCOMLib.VcComSessionClass.PeerVariable, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        var link = new VcComSessionCommunicator("dm", "", null!, MaxMessageSize, "citrix1", "user1", "pc1", false);
        var received = new ConcurrentQueue<Message>();
        link.OnMessageReceived += (s, m) => { received.Enqueue(m); return Task.CompletedTask; };

        await link.InitLinkAsync();
        using var peer = await listener.AcceptTcpClientAsync();
        listener.Stop();
        var reader = new StreamReader(peer.GetStream());
        // AutoFlush and "\n" make each written line reach the link at once as one channel line.
        var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true, NewLine = "\n" };

        // The POS announces itself; only then does the link know whom to send to.
        var connect = new Message(-1, "CONNECT");
        connect.AddParameter("PROGRAMNAME", "POSCLIENT");
        await writer.WriteLineAsync("RECV POSCLIENT 7 " + Frame(Message.Serialize(connect)));
        Assert.Equal("CONNECT", (await received.TakeAsync()).Subject);
        Assert.Equal(new[] { "POSCLIENT" }, link.ConnectTo);

        var receipt = new Message(4, "PRINTRECEIPT");
        // That is 21 characters × 40 lines = 840 characters, far over the 200 limit.
        receipt.AddParameter("RECEIPTTEXT", string.Concat(Enumerable.Repeat("Swim adult 1 x £5.00\n", 40)));
        var sent = new List<Message>();
        link.OnMessageSent += (s, m) => { sent.Add(m); return Task.CompletedTask; };
        await link.SendMessageAsync(receipt, "POSCLIENT");
        // The sent event fires once for the whole message, with the same instance, not once per
        // slice.
        Assert.Same(receipt, Assert.Single(sent));

        // Whatever came before (the acknowledgement) is skipped up to the receipt's slices.
        var frames = new List<string>();
        string line;
        // Reading stops once a slice-end frame arrives, there are more than two frames, and the
        // receipt text is among them.
        while ((line = await reader.ReadLineAsync()) != null)
        {
            Assert.StartsWith("SEND POSCLIENT ", line);
            frames.Add(Unframe(line));
            if (frames[frames.Count - 1].Contains(MessageSlice.SliceEnd) && frames.Count > 2 && frames.Any(f => f.Contains("RECEIPTTEXT")))
            {
                break;
            }
        }
        var slices = frames.Select(f => MessageSlice.Deserialize(f.Substring(MessageSlice.SlicePrefix.Length))).ToList();
        var receiptId = slices.First(s => s.Message.Contains("PRINTRECEIPT")).Id;
        // Frames from other messages, such as the acknowledgement, are left out by grouping on the
        // slice Id.
        var receiptSlices = slices.Where(s => s.Id == receiptId).ToList();
        // 840 characters of text at no more than 200 per slice already needs five slices, plus the
        // message's own overhead.
        Assert.True(receiptSlices.Count > 5);
        Assert.All(receiptSlices, s => Assert.True(s.Message.Length <= MaxMessageSize));

        // Sent back over the channel, the slices come together as the one message.
        foreach (var slice in receiptSlices)
        {
            await writer.WriteLineAsync("RECV POSCLIENT 7 " + Frame(MessageSlice.SlicePrefix + MessageSlice.Serialize(slice)));
        }

        var joined = await received.TakeAsync();
        Assert.Equal(receipt.GetParameterValueOrNull("RECEIPTTEXT"), joined.GetParameterValueOrNull("RECEIPTTEXT"));
        // The joined message keeps the original MsgId.
        Assert.Equal(receipt.MsgId, joined.MsgId);
        await link.ShutDownAsync();
    }

    /// <summary>
    /// The context of the thread that opened the session, standing for a UI thread's: the session's
    /// events run on it, and what is posted to it and throws is kept instead of ending the program.
    /// </summary>
    private class RecordingContext : SynchronizationContext
    {
        public readonly ConcurrentQueue<Exception> Thrown = new();

        public override void Send(SendOrPostCallback d, object? state)
        {
            var previous = Current;
            // While the callback runs, this context is Current, so continuations it schedules come
            // back here.
            SetSynchronizationContext(this);
            try
            {
                d(state);
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        public override void Post(SendOrPostCallback d, object? state)
        {
            try
            {
                // Post runs the callback inline, and any exception is kept rather than rethrown.
                Send(d, state);
            }
            catch (Exception ex)
            {
                Thrown.Enqueue(ex);
            }
        }
    }

    [Fact]
    public async Task Received_text_that_is_no_message_is_reported_and_the_link_goes_on()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable(VCCOMLib.VcComSessionClass.PeerVariable, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        var link = new VcComSessionCommunicator("dm", "", null!, MaxMessageSize, "citrix1", "user1", "pc1", false);
        var errors = new ConcurrentQueue<ErrorOccurredEventArgs>();
        var received = new ConcurrentQueue<Message>();
        link.OnErrorOccurred += (s, e) => { errors.Enqueue(e); return Task.CompletedTask; };
        link.OnMessageReceived += (s, m) => { received.Enqueue(m); return Task.CompletedTask; };
        var context = new RecordingContext();
        // The link is started on a pool thread that has the recording context, so its events are
        // captured there. The context is cleared afterwards so the pool thread is not left holding
        // it.
        await Task.Run(() =>
        {
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                return link.InitLinkAsync();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }
        });
        using var peer = await listener.AcceptTcpClientAsync();
        listener.Stop();
        var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true, NewLine = "\n" };

        // A message cut short by the POS, then a whole one.
        var connect = Message.Serialize(new Message(-1, "CONNECT"));
        // Half of a serialized message cannot be parsed, so exactly one receive error is expected.
        // The whole message after it must still arrive.
        await writer.WriteLineAsync("RECV POSCLIENT 7 " + Frame(connect.Substring(0, connect.Length / 2)));
        await writer.WriteLineAsync("RECV POSCLIENT 7 " + Frame(connect));

        Assert.Equal("CONNECT", (await received.TakeAsync()).Subject);
        Assert.Equal("VCCOM_RECIEVE", Assert.Single(errors).ErrorType);
        // A broken frame must be reported through the error event, not thrown onto the context.
        Assert.Empty(context.Thrown);
        await link.ShutDownAsync();
    }

    [Fact]
    public async Task Without_a_VcCom_channel_the_link_reports_VcCom_as_not_installed()
    {
        var link = new VcComSessionCommunicator("dm", "", null!, MaxMessageSize, "citrix1", "user1", "pc1", false);
        // Environment variables are process-wide and other tests set this one, so it is saved and
        // restored.
        var variable = Environment.GetEnvironmentVariable(VCCOMLib.VcComSessionClass.PeerVariable);
        Environment.SetEnvironmentVariable(VCCOMLib.VcComSessionClass.PeerVariable, null);
        try
        {
            var ex = await Assert.ThrowsAsync<VcComNotInstalledException>(() => link.InitLinkAsync());
            Assert.Contains("Citrix", ex.Message);
        }
        finally
        {
            Environment.SetEnvironmentVariable(VCCOMLib.VcComSessionClass.PeerVariable, variable);
        }
    }
}
