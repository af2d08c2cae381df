using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers;
using Torrador.DeviceManager.Legacy.Integrations;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Access control and smartcard devices as the program joins them: each driver is made by
/// ConfigurationController from devices XML and started as the program starts it, then joined to
/// the devices of a DeviceManagerProgram in browser mode on the hub, with access decisions from the
/// Devices API stand-in and the POS on the hub; each device (or its server) is its stand-in from stubs/.
/// </summary>
public class AccessControlTests : IClassFixture<AccessControlTests.Site>
{
    /// <summary>
    /// IClassFixture shares this with every test in the class. The program, the POS connection and
    /// the API registration are made once, and each test stops the devices it starts.
    /// </summary>
    public sealed class Site : IAsyncLifetime
    {
        public readonly HubProgram Hub = new();
        public readonly UiThread Ui = new();
        public readonly DeviceCollection Devices = new();
        public DevicesApiStandIn Api = null!;
        public PosPeer Pos = null!;

        public async Task InitializeAsync()
        {
            // The gates are 1, 2 (an exit) and 1001. Card 7B is allowed at gate 1 and card
            // 12345678 at gate 1001.
            Api = new DevicesApiStandIn("--setup-token SETUP-GATES", "--workstation " + Environment.MachineName, "--ws-port " + Hub.Port,
                "--gate 1", "--gate 2:exit", "--gate 1001", "--allow 7B:1", "--allow 12345678:1001");
            // The program is started with the service this registration returns, so registering
            // comes first.
            var service = await Api.RegisterAsync("SETUP-GATES");

            await Ui.StartProgramAsync(Devices, service);

            // The POS connects only once the program is running on the hub.
            Pos = new PosPeer(Hub.Url);
            await Pos.ConnectAsync();
        }

        /// <summary>
        /// The device the devices XML describes, started as Program.StartDevices starts it (on the UI
        /// thread), then one of the program's devices.
        /// </summary>
        public async Task<T> StartAsync<T>(string deviceXml) where T : Device
        {
            // Single() fails unless the XML yields exactly one device, and the cast fails if that
            // device is not a T.
            var device = (T)ConfigurationController.GetConfiguredDevices("<Devices>" + deviceXml + "</Devices>", true, null!).Single();
            // Initialised on the UI thread because drivers such as DriverPelnorex keep a
            // System.Windows.Forms.Timer, which ticks only on a thread with a message loop.
            await Ui.RunAsync(() => ((IDriver)device).DeviceInitialize());
            Devices.Add(device);
            return device;
        }

        public async Task StopAsync(Device device)
        {
            // This is the reverse of StartAsync: the device leaves the program's devices first,
            // then is terminated on the UI thread.
            Devices.Remove(device);
            await Ui.RunAsync(() => ((IDriver)device).DeviceTerminate());
        }

        public async Task DisposeAsync()
        {
            await Pos.DisposeAsync();
            Ui.Dispose();
            // Api may still be null if InitializeAsync failed before assigning it.
            Api?.Dispose();
            Hub.Dispose();
        }
    }

    private readonly Site _site;
    private readonly PosPeer _pos;

    public AccessControlTests(Site site)
    {
        _site = site;
        _pos = site.Pos;
    }

    /// <summary>
    /// The OS picks a free port for the listener. Once it stops, nothing listens there, so a
    /// connection to the returned port is refused.
    /// </summary>
    private static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task Pelnorex_logs_in_adds_and_starts_its_devices_and_card_reads_are_answered_from_access_control()
    {
        // A password of more than 16 characters, and the controller's frames sent as UTF-8 and
        // written so that a read can end inside a frame.
        using var server = new ScriptStandIn("pelnorex_server.py", "--port 0 --password secret-of-twenty-chars --utf8 --split 16");
        // The third Id holds a non-ASCII letter, which takes two bytes in UTF-8, so a split read
        // can end between its bytes.
        File.WriteAllText(SharedUtilities.GetPelnorexConfiguredDevicesFileFullName(),
            "<Devices><GATAccess><Id>1</Id><IpAddress>10.0.0.5</IpAddress><Port>8000</Port></GATAccess>" +
            "<GATAccess><Id>2</Id><IpAddress>10.0.0.6</IpAddress><Port>8000</Port></GATAccess>" +
            "<GATAccess><Id>Süd</Id><IpAddress>10.0.0.7</IpAddress><Port>8000</Port></GATAccess></Devices>");

        // A controller that cannot be reached fails the start, and leaves nothing behind to answer
        // the next start's controller as well.
        await Assert.ThrowsAsync<DriverInitialisationFailure>(() => _site.StartAsync<DriverPelnorex>(
            $"<Pelnorex Id='11' Driver='Pelnorex'><IpAddress>127.0.0.1</IpAddress><Port>{ClosedPort()}</Port></Pelnorex>"));

        var errors = new ConcurrentQueue<string>();
        // The handler is kept in a local so the finally removes the same delegate. The controller
        // is static, so a handler left on it would outlive this test.
        JsonInterfaceController.ErrorEventHandler keepError = errors.Enqueue;
        MainController.JsonInterfaceController.ClientError += keepError;
        var pelnorex = await _site.StartAsync<DriverPelnorex>(
            $"<Pelnorex Id='11' Driver='Pelnorex'><IpAddress>127.0.0.1</IpAddress><Port>{server.Port}</Port><Password>secret-of-twenty-chars</Password></Pelnorex>");
        // This reads a private field by reflection. If the field is renamed, GetField returns null
        // and this throws.
        object Private(string name) => typeof(DriverPelnorex).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(pelnorex)!;
        // This matches device 1's add request, which is counted to show it is sent exactly once
        // per start.
        bool AddOfDevice1(string line) => line.StartsWith("RECV DC_AddFunlineDeviceRequest") && line.Contains("\"UniqueDeviceId\":\"1\"");
        try
        {
            await server.SeenAsync("LOGIN", "OK");

            // The start-up: the client name, then the configured devices added and started (the
            // controller knows a device's cards only once it is added).
            await server.SeenAsync("RECV DC_SetClientNameRequest", "\"name\":\"" + Environment.MachineName + "\"");
            await server.SeenAsync("RECV DC_AddFunlineDeviceRequest", "\"remoteLocation\":\"10.0.0.6\"", "\"UniqueDeviceId\":\"2\"");
            await server.SeenAsync("RECV FL_StartRequest", "\"UniqueDeviceId\":\"1\"");
            await server.SeenAsync("RECV FL_StartRequest", "\"UniqueDeviceId\":\"2\"");
            // Device 1 has been started by now, and its add request appears exactly once.
            Assert.Single(server.Lines, AddOfDevice1);
            // The gate list reaches the driver before any card, because card checks are made
            // against these gates.
            await _pos.SendAsync(11, "SENDGATELIST", ("1", "false"), ("2", "true"));

            // An allowed card: checked with the API for the device's gate, the gate opened.
            server.Send("CARD 1 123");
            // The driver passes the card number on in hex: 123 is 0x7B, the card allowed at gate
            // 1.
            var check = await _pos.ReceivedAsync(11, "ACCESSCONTROLCHECK", ("BARCODENUMBER", "7B"));
            Assert.Equal(("1", "Yes"), (check.GetParameterValueOrNull("SCANNERNUMBER"), check.GetParameterValueOrNull("ALLOWED")));
            await _pos.ReceivedAsync(11, "GATEOPENED", ("GATENUMBER", "1"));
            await server.SeenAsync("CARDRESPONSE", " 1 123 AUTHORIZED ReleaseImmediately=true Texts=\"Entry Allowed\"");

            // A card the API refuses: nothing opens it, and the controller is told no after the timeout.
            server.Send("CARD 1 999");
            // 999 is 0x3E7, which the API does not allow.
            Assert.Equal("No", (await _pos.ReceivedAsync(11, "ACCESSCONTROLCHECK", ("BARCODENUMBER", "3E7"))).GetParameterValueOrNull("ALLOWED"));
            await server.SeenAsync("CARDRESPONSE", " 1 999 DENIED ReleaseImmediately=false Texts=\"Access Denied\"");

            // On the exit gate the second antenna lets the card out at once, and a locker in use is refused.
            server.Send("CARD 2 555 2");
            server.Send("CARD 2 556 1 true");
            await server.SeenAsync("CARDRESPONSE", " 2 555 AUTHORIZED ReleaseImmediately=true Texts=\"Exit Allowed\"");
            await server.SeenAsync("CARDRESPONSE", " 2 556 DENIED ReleaseImmediately=false Texts=\"Locker In Use\"");
            // 555 and 556 are 0x22B and 0x22C; neither exit card was checked with the POS.
            Assert.DoesNotContain(_pos.History, m => m.GetParameterValueOrNull("BARCODENUMBER") is "22B" or "22C");
            Assert.Empty(errors);

            // Stopped, the driver stops its expiry sweep and lets the controller go; started again,
            // it adds each device once.
            await _site.StopAsync(pelnorex);
            Assert.False(((System.Windows.Forms.Timer)Private("_timerCleanup")).Enabled);
            await server.SeenAsync("disconnected");
            // Only lines after this count belong to the restart.
            var restart = server.Lines.Count;
            await _site.Ui.RunAsync(() => pelnorex.DeviceInitialize());
            // Waits until the restart has asked the controller for its devices before counting
            // device 1's adds since then.
            await Waiting.UntilAsync(() => server.Lines.Skip(restart).Any(l => l.StartsWith("RECV DC_GetDevicesRequest")));
            Assert.Single(server.Lines.Skip(restart), AddOfDevice1);
        }
        finally
        {
            MainController.JsonInterfaceController.ClientError -= keepError;
            await _site.StopAsync(pelnorex);
        }
    }

    [Fact]
    public async Task Pelnorex_refused_login_is_reported_and_goes_no_further()
    {
        using var server = new ScriptStandIn("pelnorex_server.py", "--port 0 --password secret");

        // The Pelnorex client's controllers are static, so this client gets an application domain of its own.
        var domain = AppDomain.CreateDomain("pelnorex", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            // DoCallBack takes a method with no arguments, so the port goes in, and the notice
            // comes out, as domain data.
            domain.SetData("port", server.Port);
            domain.DoCallBack(StartPelnorexWithTheWrongPassword);
            // The notice is Title + ": " + Message, so the title is "GAT Connect" and the message
            // begins "Error: ".
            Assert.StartsWith("GAT Connect: Error: ", (string)domain.GetData("notice"));
        }
        finally
        {
            // Unloading the domain drops its static controllers along with the client.
            AppDomain.Unload(domain);
        }

        // The server received the first authentication request but never a LOGIN, the second
        // request or any DC_ request, so a refused client sends nothing more.
        await server.SeenAsync("RECV AuthenticationRequestA");
        Assert.DoesNotContain(server.Lines, l => l.StartsWith("LOGIN") || l.StartsWith("RECV AuthenticationRequestB") || l.StartsWith("RECV DC_"));
    }

    private static void StartPelnorexWithTheWrongPassword()
    {
        // This runs inside the other domain, with its own UI thread. DoCallBack is synchronous, so
        // the tasks are waited on here.
        var port = (int)AppDomain.CurrentDomain.GetData("port");
        var pelnorex = (DriverPelnorex)ConfigurationController.GetConfiguredDevices(
            $"<Devices><Pelnorex Id='11' Driver='Pelnorex'><IpAddress>127.0.0.1</IpAddress><Port>{port}</Port><Password>wrong</Password></Pelnorex></Devices>", true, null!).Single();
        var notices = new ConcurrentQueue<string>();
        pelnorex.OnNotifyMessage += (s, e) => notices.Enqueue(e.Title + ": " + e.Message);
        using var ui = new UiThread();
        ui.RunAsync(() => pelnorex.DeviceInitialize()).Wait();
        AppDomain.CurrentDomain.SetData("notice", notices.TakeAsync().Result);
        ui.RunAsync(() => pelnorex.DeviceTerminate()).Wait();
    }

    [Fact]
    public async Task Pelnorex_json_interface_without_frame_bytes_passes_on_each_read_and_a_handler_may_close_it()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var json = new JsonInterfaceController();
        var received = new ConcurrentQueue<string>();
        var events = new ConcurrentQueue<string>();
        // On the "bye" text the handler closes the controller from inside DataReceived.
        json.DataReceived += text => { received.Enqueue(text); if (text.Contains("bye")) json.Close(); };
        json.ClientDisconnected += (s, e) => events.Enqueue("disconnected");
        json.ClientError += message => events.Enqueue("error " + message);
        try
        {
            Assert.True(json.Open("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 0, 0, "", ""));
            using var peer = await listener.AcceptTcpClientAsync();
            foreach (var text in new[] { "{\"Caption\":\"hello\"}", "{\"Caption\":\"bye\"}" })
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                peer.GetStream().Write(bytes, 0, bytes.Length);
                // Each text is awaited before the next is written, so each read holds one whole
                // text.
                Assert.Equal(text, await received.TakeAsync());
            }
            // This leaves time for a late error or a second disconnect. Closing from the handler
            // must give exactly one disconnected event and no error.
            await Task.Delay(500);
            Assert.Equal(new[] { "disconnected" }, events);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task Pelnorex_add_device_dialog_sends_a_writer_whatever_its_disabled_port_box_holds()
    {
        // Nothing listens on this port; the request is seen through CommandSent.
        var client = new ExternalFrameworks.Pelnorex.PelnorexClient("127.0.0.1", ClosedPort(), "", "", null);
        var sent = new ConcurrentQueue<ExternalFrameworks.Pelnorex.Commands.CommandBase>();
        CommunicationController.CommandSentTextEventHandler keepSent = (command, deviceId) => sent.Enqueue(command);
        MainController.CommunicationController.CommandSent += keepSent;
        try
        {
            await _site.Ui.RunAsync(() =>
            {
                using var form = new ExternalFrameworks.Pelnorex.frmAddDevice();
                form.Initialize(client);
                form.Controls.Find("txtUniqueId", true)[0].Text = "W1";
                // The writer type disables the port box, and an empty box must not stop the
                // request.
                form.Controls.Find("txtPort", true)[0].Text = "";
                ((ComboBox)form.Controls.Find("cmbDeviceType", true)[0]).SelectedItem = ExternalFrameworks.Pelnorex.Enums.ManagedDeviceType.GATWriter6000F;
                // The click handler is private, so it is invoked by reflection with no sender.
                typeof(ExternalFrameworks.Pelnorex.frmAddDevice).GetMethod("btnAddDevice_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
                    .Invoke(form, new object?[] { null, EventArgs.Empty });
            });
            var request = (ExternalFrameworks.Pelnorex.Commands.GenericRequest)Assert.Single(sent);
            Assert.Equal(("DC_AddCardReaderDeviceRequest", "W1"), (request.Caption, request.UniqueDeviceId));
        }
        finally
        {
            MainController.CommunicationController.CommandSent -= keepSent;
            client.Dispose();
        }
    }

    [Fact]
    public async Task Paxton_watches_the_listed_doors_a_swipe_goes_through_access_control_and_OPENGATE_opens_the_door()
    {
        using var net2 = new ScriptStandIn("paxton_server.py", "--port 0 --operator 1:Admin:secret --door 1001:777001 --door Lobby:777002");
        // A wrong password fails the start with an exception whose message carries the server's
        // refusal.
        var refused = await Assert.ThrowsAsync<Exception>(() => _site.StartAsync<DriverPaxton>(
            $"<Paxton Id='12' Driver='Paxton'><Host>127.0.0.1</Host><Port>{net2.Port}</Port><LoginName>Admin</LoginName><Password>wrong</Password></Paxton>"));
        Assert.Contains("Authentication Failure", refused.Message);

        var paxton = await _site.StartAsync<DriverPaxton>(
            $"<Paxton Id='12' Driver='Paxton'><Host>127.0.0.1</Host><Port>{net2.Port}</Port><LoginName>Admin</LoginName><Password>secret</Password><GateOpenTime>2500</GateOpenTime></Paxton>");
        try
        {
            // 1001 is a door on the server (777001) and 5 is not, so only 777001 is monitored.
            await _pos.SendAsync(12, "SENDGATELIST", ("1001", "false"), ("5", "false"));
            await net2.SeenAsync("MONITOR 777001");

            // Swipes in a row each open the door, the later ones arriving while it opens.
            for (var swipe = 0; swipe < 3; swipe++)
            {
                net2.Send("SWIPE 777001 12345678");
            }
            for (var swipe = 0; swipe < 3; swipe++)
            {
                Assert.Equal("Yes", (await _pos.ReceivedAsync(12, "ACCESSCONTROLCHECK", ("BARCODENUMBER", "12345678"), ("SCANNERNUMBER", "1001"))).GetParameterValueOrNull("ALLOWED"));
                await _pos.ReceivedAsync(12, "GATEOPENED", ("GATENUMBER", "1001"));
            }
            // Every open uses the 2500 ms GateOpenTime.
            await Waiting.UntilAsync(() => net2.Lines.Count(l => l == "OPENED 777001 2500") == 3);

            net2.Send("SWIPE 777001 555");
            Assert.Equal("No", (await _pos.ReceivedAsync(12, "ACCESSCONTROLCHECK", ("BARCODENUMBER", "555"))).GetParameterValueOrNull("ALLOWED"));
            net2.Send("SWIPE 777002 12345678");
            await net2.SeenAsync("SWIPED 777002 12345678 23 TO 0");

            // OPENGATE gives a fourth open of door 777001.
            await _pos.SendAsync(12, "OPENGATE", ("GATENUMBER", "1001"));
            await Waiting.UntilAsync(() => net2.Lines.Count(l => l == "OPENED 777001 2500") == 4);
        }
        finally
        {
            await _site.StopAsync(paxton);
        }
        await net2.SeenAsync("disconnected");
    }

    [Fact]
    public async Task Legacy_integration_server_Paxton_and_Capita_calls_answer_as_its_callers_expect()
    {
        using var net2 = new ScriptStandIn("paxton_server.py", "--port 0 --operator 1:Admin:secret --door 1001:777001");
        using var gateway = new ScriptStandIn("capita_gateway.py", "--port 0 --site 1001");
        var server = new LegacyIntegrationServerImp();
        var swipes = new ConcurrentQueue<(int Card, int Gate)>();
        server.OnPaxtonCardSwipped += (card, gate) => swipes.Enqueue((card, gate));

        // Before PaxtonConnect, the calls return the exception message instead of throwing.
        Assert.StartsWith("Object reference not set", server.PaxtonMonitorGate(1001));
        Assert.Contains("Authentication Failure", server.PaxtonConnect("127.0.0.1", net2.Port, "Admin", "wrong", ""));
        // An empty string means success; errors come back as text.
        Assert.Equal("", server.PaxtonConnect("127.0.0.1", net2.Port, "Admin", "secret", ""));
        await net2.SeenAsync("disconnected"); // the refused connection is let go
        Assert.Equal("Failed to monitor Door 5", server.PaxtonMonitorGate(5));
        Assert.Equal("", server.PaxtonMonitorGate(1001));
        net2.Send("SWIPE 777001 4321");
        // The swipe event carries the card number and gate 1001, not the door id 777001.
        Assert.Equal((4321, 1001), await swipes.TakeAsync());
        Assert.Equal("", server.PaxtonOpenGate(1001, 1500));
        await net2.SeenAsync("OPENED 777001 1500");
        Assert.Equal("OpenDoor failed", server.PaxtonOpenGate(5, 1500));
        // Calling CleanUp twice must not throw. Afterwards the calls fail as they did before
        // connecting.
        server.PaxtonCleanUp();
        server.PaxtonCleanUp();
        Assert.StartsWith("Object reference not set", server.PaxtonOpenGate(1001, 1500));

        Assert.StartsWith("Object reference not set", server.CapitaStatusCheck("<smartGatewayStatusRequest/>"));
        Assert.Equal("", server.CapitaInitialize($"http://127.0.0.1:{gateway.Port}/CardPayments.asmx", 5000));
        Assert.Contains("<systemOpen>OK</systemOpen>", server.CapitaStatusCheck(
            "<smartGatewayStatusRequest><siteId>1001</siteId><smartClientIpAddress>127.0.0.1</smartClientIpAddress></smartGatewayStatusRequest>"));
        // A new Guid makes each run's transaction id unique.
        var payment = server.ExtendedPayment("<smartGatewayTranReq><header><uniqueTranId>T-" + Guid.NewGuid().ToString("N") + "</uniqueTranId><siteId>1001</siteId></header>" +
            "<payments><payment><amountInMinorUnits>1250</amountInMinorUnits></payment></payments></smartGatewayTranReq>");
        Assert.Contains("<statusCode>0</statusCode>", payment);
        Assert.Contains("<responseCode>00</responseCode>", payment);
        // Initialising against a closed port still returns an empty string. The failure shows only
        // in the next call's reply, which holds the exception text.
        Assert.Equal("", server.CapitaInitialize($"http://127.0.0.1:{ClosedPort()}/CardPayments.asmx", 5000));
        Assert.Contains("-  at ", server.CapitaStatusCheck("<smartGatewayStatusRequest/>"));
    }

    [Fact]
    public async Task Ievo_fingerprint_match_becomes_BARCODE_with_the_scanner_number_of_its_scanner()
    {
        // This reader is initialised outside the site, so the failed reader never becomes one of
        // the program's devices.
        Assert.Throws<DriverInitialisationFailure>(() => ConfigurationController.GetConfiguredDevices(
            $"<Devices><IevoFingerPrintReader Id='13' Driver='IevoFingerPrintReader'><IpAddress>127.0.0.1</IpAddress><IpPort>{ClosedPort()}</IpPort></IevoFingerPrintReader></Devices>",
            true, null!).OfType<IDriver>().Single().DeviceInitialize());

        using var reader = new ScriptStandIn("ievo_reader.py", "--port 0 --enrol ann-thumb:M100");
        var ievo = await _site.StartAsync<DriverIevoFingerPrintReader>(
            $"<IevoFingerPrintReader Id='13' Driver='IevoFingerPrintReader'><IpAddress>127.0.0.1</IpAddress><IpPort>{reader.Port}</IpPort><ScannerNumber1>1</ScannerNumber1><ScannerNumber2>2</ScannerNumber2></IevoFingerPrintReader>");
        try
        {
            await reader.SeenAsync("connected");
            reader.Send("PLACE 1 ann-thumb");
            // ScannerNumber1 gives scanner 1 the SCANNERNUMBER 1.
            await _pos.ReceivedAsync(13, "BARCODE", ("BARCODENUMBER", "M100"), ("SCANNERNUMBER", "1"));

            reader.Send("PLACE 2 stranger-thumb");
            // A print with no match is answered to the reader only.
            await reader.SeenAsync("SENT NOMATCH 2 TO 1");
            reader.Send("ENROL bob-index M200");
            reader.Send("PLACE 2 bob-index");
            await _pos.ReceivedAsync(13, "BARCODE", ("BARCODENUMBER", "M200"), ("SCANNERNUMBER", "2"));
            // Only the two matches reached the POS from device 13, so the unmatched print sent
            // nothing.
            Assert.Equal(2, _pos.History.Count(m => m.DeviceId == 13));
        }
        finally
        {
            await _site.StopAsync(ievo);
        }
    }

    [Fact]
    public async Task Fujitsu_smartcard_fields_become_SMARTCARDRECEIVED_and_its_id_BARCODE()
    {
        const string Smartcard = "<SmartcardReader Id='14' Driver='FujitsuSmartcard'></SmartcardReader>";
        // With no reader set in the variable, initialising fails with this message.
        Environment.SetEnvironmentVariable(FJSmartCard.CCDAReader.ReaderVariable, null);
        Assert.Equal("Could not detect Fujitsu ActiveX DLL.", Assert.Throws<DriverInitialisationFailure>(() =>
            ConfigurationController.GetConfiguredDevices("<Devices>" + Smartcard + "</Devices>", true, null!).OfType<IDriver>().Single().DeviceInitialize()).Message);

        var card = Path.GetTempFileName();
        // DATE OF BIRTH is day/month/year: 25/12/1980 is 25 December.
        File.WriteAllText(card, "{\"PIN\": \"1234\", \"SMARTCARDID\": \"6338001234\", \"CARDNO\": \"0042\", \"SURNAME\": \"Smith\", " +
            "\"FORENAME\": \"Ann\", \"DATE OF BIRTH\": \"25/12/1980\", \"POSTCODE\": \"LS1 1AA\"}");
        var lockedCard = Path.GetTempFileName();
        File.WriteAllText(lockedCard, "{\"PIN\": \"9999\", \"SMARTCARDID\": \"6338009999\", \"SURNAME\": \"Jones\", \"DATE OF BIRTH\": \"03/07/1975\"}");
        using var reader = new ScriptStandIn("fujitsu_reader.py", $"--port 0 --card \"{card}\"");
        Environment.SetEnvironmentVariable(FJSmartCard.CCDAReader.ReaderVariable, "127.0.0.1:" + reader.Port);
        var smartcard = await _site.StartAsync<DriverFujitsuSmartcard>(Smartcard);
        try
        {
            await _pos.SendAsync(14, "REQUESTSMARTCARD");
            var read = await _pos.ReceivedAsync(14, "SMARTCARDRECEIVED");
            // DOB is the date as DateTime.ToString() gives it. COUNTY, which the card lacks, comes
            // back as an empty string, not null.
            Assert.Equal(("6338001234", "0042", "Smith", "Ann", "LS1 1AA", new DateTime(1980, 12, 25).ToString(), ""),
                (read.GetParameterValueOrNull("BARCODENUMBER"), read.GetParameterValueOrNull("CARDNO"), read.GetParameterValueOrNull("SURNAME"),
                read.GetParameterValueOrNull("FORENAMES"), read.GetParameterValueOrNull("POSTCODE"), read.GetParameterValueOrNull("DOB"),
                read.GetParameterValueOrNull("COUNTY")));

            await _pos.SendAsync(14, "REQUESTBARCODE");
            await _pos.ReceivedAsync(14, "BARCODE", ("BARCODENUMBER", "6338001234"));

            // A card whose PIN is not the one presented cannot be read; no card gives no id.
            reader.Send("INSERT " + lockedCard);
            await reader.SeenAsync("INSERTED 6338009999");
            await _pos.SendAsync(14, "REQUESTSMARTCARD");
            await _pos.ReceivedAsync(14, "SMARTCARDERROR");
            await reader.SeenAsync("PIN WRONG");
            reader.Send("REMOVE");
            await reader.SeenAsync("REMOVED");
            await _pos.SendAsync(14, "REQUESTBARCODE");
            await _pos.ReceivedAsync(14, "BARCODEERROR");
            // The locked card's id never reached the POS.
            Assert.DoesNotContain(_pos.History, m => m.GetParameterValueOrNull("BARCODENUMBER") == "6338009999");

            // A reader set up with that card's PIN reads it; its dates are the card's (Gregorian)
            // dates whatever the calendar of the till's culture (Thai, whose calendar is Buddhist).
            var pinned = await _site.StartAsync<DriverFujitsuSmartcard>("<SmartcardReader Id='15' Driver='FujitsuSmartcard'><Pin>9999</Pin></SmartcardReader>");
            try
            {
                reader.Send("INSERT " + lockedCard);
                await reader.SeenAsync("INSERTED 6338009999");
                var thai = new System.Globalization.CultureInfo("th-TH");
                await _site.Ui.RunAsync(() =>
                {
                    // The culture is set on the UI thread, where RequestSmartcardScan runs.
                    Thread.CurrentThread.CurrentCulture = thai;
                    pinned.RequestSmartcardScan();
                });
                read = await _pos.ReceivedAsync(15, "SMARTCARDRECEIVED");
                // In the Thai culture 1975 shows as the Buddhist year 2518 (1975 + 543), while the
                // date is still 3 July 1975.
                Assert.Equal(("Jones", new DateTime(1975, 7, 3).ToString(thai)), (read.GetParameterValueOrNull("SURNAME"), read.GetParameterValueOrNull("DOB")));
            }
            finally
            {
                await _site.StopAsync(pinned);
            }
        }
        finally
        {
            await _site.StopAsync(smartcard);
            // The variable is cleared so later tests start without a reader address.
            Environment.SetEnvironmentVariable(FJSmartCard.CCDAReader.ReaderVariable, null);
        }
    }
}
