using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR.Client;
using Torrador.DeviceManager.Comms;
using Torrador.DeviceManager.Comms.Models;
using Torrador.DeviceManager.Comms.WebSockets;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

public class HubLinkTests : IClassFixture<HubProgram>
{
    private readonly HubProgram _hub;

    public HubLinkTests(HubProgram hub)
    {
        _hub = hub;
    }

    private class Envelope
    {
        public string? SenderUser { get; set; }
        public string? TargetUser { get; set; }
        public DateTime SenderDateTimeUtc { get; set; }
        public string? Message { get; set; }
    }

    /// <summary>
    /// A POS client on the hub, as the point-of-sale program connects.
    /// </summary>
    private class Peer : IAsyncDisposable
    {
        public readonly HubConnection Connection;
        public readonly ConcurrentQueue<Message> Received = new();

        public Peer(string url, string user)
        {
            Connection = new HubConnectionBuilder().WithUrl(url + "hubs/devicemanager?user=" + user).Build();
            // Every hub envelope is parsed into a Message and queued for NextAsync.
            Connection.On<Envelope>("DeviceMessage", e => Received.Enqueue(Message.Deserialize(e.Message!.Trim())));
        }

        public Task SendAsync(Message message) =>
            Connection.SendAsync("DeviceMessage", new Envelope { SenderUser = "pos", SenderDateTimeUtc = DateTime.UtcNow, Message = Message.Serialize(message) });

        public Task<Message> NextAsync(string subject) => Received.TakeAsync(m => m.Subject == subject);

        public ValueTask DisposeAsync() => Connection.DisposeAsync();
    }

    private WebSocketCommunicator NewDeviceManagerLink(TorradorDeviceConfigurationService? store = null)
    {
        // The same workstation id goes into the stored registration and the communicator.
        var workstation = Guid.NewGuid();
        // Only a store the caller did not pass gets a registration. A passed store is used as it
        // stands, so an empty one gives an unregistered link.
        if (store == null)
        {
            store = new TorradorDeviceConfigurationService();
            store.Initialize(Path.GetTempFileName() + ".json");
            store.SaveRegisterationInfo(Guid.NewGuid(), "Centre", "jwt", Guid.NewGuid(), workstation, Environment.MachineName, "DM", DateTime.Now);
        }
        // Nothing is expected at loopback port 9. These links only talk to the hub.
        var service = new TorradorDeviceService(store, "http://127.0.0.1:9/", Path.GetTempFileName());
        return new WebSocketCommunicator("dm", _hub.Url, "till-user", "till-pc", workstation, service, "1.2.3");
    }

    [Fact]
    public async Task Handshake_relay_and_disconnect_through_the_hub()
    {
        await using var pos = new Peer(_hub.Url, "pos");
        await pos.Connection.StartAsync();
        var link = NewDeviceManagerLink();
        var received = new ConcurrentQueue<Message>();
        link.OnMessageReceived += (s, m) => { received.Enqueue(m); return Task.CompletedTask; };

        await link.InitLinkAsync();
        var envelopes = new ConcurrentQueue<DeviceHubMessage>();
        link.OnHubMessageRecieved += (s, e) => { envelopes.Enqueue(e.Message!); return Task.CompletedTask; };
        // Once linked, the Device Manager announces itself to the POS as "dm".
        Assert.Equal("dm", (await pos.NextAsync("CONNECT")).GetParameterValueOrNull("PROGRAMNAME"));
        Assert.Equal(HubConnectionStatus.Connected, link.CommunicatorStatus.ConnectionStatus);

        // CONNECT carries device id -1, as in the payment tests.
        var connect = new Message(-1, "CONNECT");
        connect.AddParameter("PROGRAMNAME", "pos");
        await pos.SendAsync(connect);
        Assert.Equal("dm", (await pos.NextAsync("CONNECTACKNOWLEDGE")).GetParameterValueOrNull("PROGRAMNAME"));
        // ConnectTo is updated asynchronously after the acknowledgement, so poll for it.
        await Waiting.UntilAsync(() => link.ConnectTo.Contains("pos"));

        await pos.SendAsync(new Message(3, "OPENDRAWER"));
        // The POS's CONNECT reaches OnMessageReceived before the OPENDRAWER sent after it.
        Assert.Equal("CONNECT", (await received.TakeAsync()).Subject);
        var drawer = await received.TakeAsync();
        Assert.Equal((3, "OPENDRAWER"), (drawer.DeviceId, drawer.Subject));
        // The raw envelope keeps the SenderUser set by Peer.SendAsync.
        Assert.Equal("pos", (await envelopes.TakeAsync(e => e.Message!.Contains("OPENDRAWER"))).SenderUser);

        var barcode = new Message(5, "BARCODE");
        barcode.AddParameter("BARCODENUMBER", "M100");
        await link.SendMessageAsync(barcode, "pos");
        Assert.Equal("M100", (await pos.NextAsync("BARCODE")).GetParameterValueOrNull("BARCODENUMBER"));

        await pos.Connection.StopAsync();
        // Stopping the POS connection removes it from ConnectTo.
        await Waiting.UntilAsync(() => !link.ConnectTo.Contains("pos"));
        await link.ShutDownAsync();
    }

    /// <summary>
    /// Keeps what an async void handler started on its thread leaves unhandled. The test host
    /// outlives such an exception (its config keeps the legacy policy); the program ends on it.
    /// </summary>
    private sealed class UnhandledKeeper : SynchronizationContext
    {
        public readonly ConcurrentQueue<Exception> Unhandled = new();

        /// <summary>
        /// Runs the callback inline on the posting thread instead of queueing it. A continuation of
        /// an async void handler therefore throws here, where it is recorded.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object? state)
        {
            try
            {
                callback(state);
            }
            catch (Exception ex)
            {
                Unhandled.Enqueue(ex);
            }
        }
    }

    [Fact]
    public async Task A_send_while_the_hub_is_away_fails_is_not_reported_as_sent_and_a_device_event_then_leaves_the_program_running()
    {
        // A hub of its own, because this test kills it; the class fixture's hub serves the other
        // tests.
        var hub = new HubProgram();
        using var api = new DevicesApiStandIn("--setup-token SETUP-AWAY", "--ws-port " + hub.Port);
        var devices = ConfigurationController.GetConfiguredDevices("<Devices><SmartcardReader Id='14' Driver='FujitsuSmartcard'/></Devices>", true, null!);
        await WinFormsPostTarget.EnsureRunningAsync();
        var link = (await new UiThread().StartProgramAsync(devices, await api.RegisterAsync("SETUP-AWAY"))).Communicator;
        var sent = new ConcurrentQueue<Message>();
        var errors = new ConcurrentQueue<ErrorOccurredEventArgs>();
        link.OnMessageSent += (s, m) => { sent.Enqueue(m); return Task.CompletedTask; };
        link.OnErrorOccurred += (s, e) => { errors.Enqueue(e); return Task.CompletedTask; };
        await link.SendMessageAsync(new Message(3, "DRAWEROPENED"), "pos");
        // A send while connected is reported through OnMessageSent. It is dequeued here, so sent
        // must stay empty from now on.
        Assert.Equal("DRAWEROPENED", (await sent.TakeAsync()).Subject);

        // Killing the hub process drops the connection, and the link moves to Reconnecting.
        hub.Dispose();
        await Waiting.UntilAsync(() => link.CommunicatorStatus.ConnectionStatus == HubConnectionStatus.Reconnecting);
        // A send while reconnecting throws. It raises exactly one error naming the subject and no
        // OnMessageSent.
        await Assert.ThrowsAnyAsync<Exception>(() => link.SendMessageAsync(new Message(3, "DRAWEROPENED"), "pos"));
        Assert.Contains("DRAWEROPENED", Assert.Single(errors).Data);

        // Two reads of a reader that is not there, on a thread of their own as a device's thread
        // is: each BARCODEERROR fails to send the same way, and nothing is left unhandled to end
        // the program.
        var keeper = new UnhandledKeeper();
        var reader = (DriverFujitsuSmartcard)devices.Single();
        var reads = new Thread(() =>
        {
            // With this context, anything an async void handler leaves unhandled on this thread
            // lands in keeper.Unhandled.
            SynchronizationContext.SetSynchronizationContext(keeper);
            reader.RequestBarcodeScan();
            reader.RequestBarcodeScan();
        });
        reads.Start();
        reads.Join();
        // Each of the two reads produces its own failed BARCODEERROR send.
        Assert.Equal(2, errors.Count(e => e.Data.Contains("BARCODEERROR")));
        Assert.Empty(keeper.Unhandled);
        Assert.Empty(sent);
        await link.ShutDownAsync();
    }

    [Fact]
    public async Task A_link_refused_for_want_of_a_registration_links_once_the_device_is_registered()
    {
        await using var pos = new Peer(_hub.Url, "pos");
        await pos.Connection.StartAsync();
        var store = new TorradorDeviceConfigurationService();
        store.Initialize(Path.GetTempFileName() + ".json");
        var link = NewDeviceManagerLink(store: store);

        // ThrowsAsync requires the exact type Exception, not a subclass.
        var refused = await Assert.ThrowsAsync<Exception>(() => link.InitLinkAsync());
        Assert.Contains("not registered", refused.Message);
        store.SaveRegisterationInfo(Guid.NewGuid(), "Centre", "jwt", Guid.NewGuid(), Guid.NewGuid(), Environment.MachineName, "DM", DateTime.Now);
        // The refusal is not kept: the same link succeeds once the store holds a registration.
        await link.InitLinkAsync();

        Assert.Equal("dm", (await pos.NextAsync("CONNECT")).GetParameterValueOrNull("PROGRAMNAME"));
        await link.ShutDownAsync();
    }

    [Fact]
    public async Task Hub_refuses_an_unknown_user_and_a_second_connection_of_a_user()
    {
        await using var first = new Peer(_hub.Url, "mm");
        await first.Connection.StartAsync();

        // "stranger" is not a known user. "mm" is already connected through first.
        foreach (var user in new[] { "stranger", "mm" })
        {
            await using var refused = new Peer(_hub.Url, user);
            var closed = new TaskCompletionSource<Exception?>();
            refused.Connection.Closed += e => { closed.TrySetResult(e); return Task.CompletedTask; };

            // A refusal may show as StartAsync throwing or as Closed after a start. Either
            // completes closed. The wait is capped at 10 s.
            try
            {
                await refused.Connection.StartAsync();
                await Task.WhenAny(closed.Task, Task.Delay(10000));
            }
            catch (Exception ex)
            {
                closed.TrySetResult(ex);
            }

            Assert.True(closed.Task.IsCompleted, user + " was not refused");
        }

        // The refused duplicate must not drop the first "mm" connection.
        Assert.Equal(HubConnectionState.Connected, first.Connection.State);
    }
}
