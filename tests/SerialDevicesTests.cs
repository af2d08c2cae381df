using System.Reflection;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Drivers.Forms;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// The serial and keyboard devices as the program joins them: the devices file's drivers, started
/// as the program starts them, DeviceManagerProgram in browser mode on the hub with the Devices API
/// stand-in, and the POS on the hub; each serial device is stubs/serial_device.py on a pty, the
/// keyboard is stubs/keyboard_peer.py behind the hook stand-in.
/// </summary>
public class SerialDevicesTests : IClassFixture<SerialDevicesTests.Till>, IAsyncLifetime
{
    private const int Reader = 1, Wedge = 2, Drawer = 3, Nortech = 5, Kicker = 6, Multi = 8;

    public sealed class Till : IAsyncLifetime
    {
        public readonly HubProgram Hub = new();
        public DevicesApiStandIn Api = null!;
        public readonly SerialDeviceStandIn ReaderPort = new(), NortechPort = new(), Kicker1Port = new(), Kicker2Port = new(), MultiPort = new(), DrawerPort = new();
        public readonly KeyboardStandIn Keyboard = new();
        public UiThread Ui = null!;
        public DeviceCollection Devices = null!;
        public DeviceManagerProgram Program = null!;
        public PosPeer Pos = null!;

        public async Task InitializeAsync()
        {
            await WinFormsPostTarget.EnsureRunningAsync();
            Ui = new UiThread();
            // M100 is allowed only at gate 1: the serial reader's M100, which has no gate, is
            // refused, while the Nortech's R1:M100 is allowed.
            Api = new DevicesApiStandIn("--setup-token SETUP-SERIAL", "--workstation " + Environment.MachineName, "--ws-port " + Hub.Port, "--gate 1", "--allow M100:1");
            var xml = "<Devices>" +
                $"<GateController Id='{Nortech}' Driver='Nortech'><PortName>{NortechPort.PortName}</PortName><GateList>1,2</GateList><GateOpenTime>3</GateOpenTime></GateController>" +
                $"<BarcodeScanner Id='{Reader}' Driver='SerialPort'><PortName>{ReaderPort.PortName}</PortName><TerminatingCharacter>\\r</TerminatingCharacter><MaxTimeBetweenChars>50</MaxTimeBetweenChars></BarcodeScanner>" +
                $"<BarcodeScanner Id='{Wedge}' Driver='KeyboardWedge'><TerminatingCharacter>\\r</TerminatingCharacter><MaxTimeBetweenKeys>100</MaxTimeBetweenKeys><CharacterMask>[0-9A-Z]</CharacterMask><InputMask>L00</InputMask></BarcodeScanner>" +
                $"<GateKicker Id='{Kicker}' Driver='GateKicker'><PortName>{Kicker1Port.PortName}</PortName><GateNumber>1</GateNumber></GateKicker>" +
                $"<GateKicker Id='7' Driver='GateKicker'><PortName>{Kicker2Port.PortName}</PortName><GateNumber>2</GateNumber></GateKicker>" +
                $"<GateKickerMulti Id='{Multi}' Driver='GateKickerMulti'><PortName>{MultiPort.PortName}</PortName></GateKickerMulti>" +
                $"<TillDrawer Id='{Drawer}' Driver='SerialTillDrawer'><PortName>{DrawerPort.PortName}</PortName><PopCode>27,112,0,25,250</PopCode></TillDrawer>" +
                "</Devices>";

            // Registration comes first because the service is passed into every driver built from
            // the XML.
            var service = await Api.RegisterAsync("SETUP-SERIAL");

            Devices = await Ui.RunAsync(() =>
            {
                var devices = ConfigurationController.GetConfiguredDevices(xml, true, service);
                foreach (var driver in devices.OfType<IDriver>())
                {
                    driver.DeviceInitialize();
                }
                return devices;
            });
            Program = await Ui.StartProgramAsync(Devices, service);

            Pos = new PosPeer(Hub.Url);
            await Pos.ConnectAsync();
        }

        public async Task DisposeAsync()
        {
            await Pos.DisposeAsync();
            await Ui.RunAsync(() =>
            {
                foreach (var driver in Devices.OfType<IDriver>())
                {
                    driver.DeviceTerminate();
                }
            });
            // When WinForms' awaits all continue on this UI thread, it stays for the test classes after.
            if (!await WinFormsPostTarget.IsHostedByAsync(Ui))
            {
                Ui.Dispose();
            }
            foreach (var standIn in new IDisposable[] { Keyboard, ReaderPort, NortechPort, Kicker1Port, Kicker2Port, MultiPort, DrawerPort, Api, Hub })
            {
                standIn?.Dispose();
            }
        }

        /// <summary>
        /// Opens the device's Test dialog (modal, as the Devices window's Test button does) and
        /// returns it once it shows.
        /// </summary>
        public async Task<frmBarcodeScanTest> OpenTestFormAsync(int deviceId)
        {
            // DeviceTest shows a modal dialog and returns only once it closes, so it is not
            // awaited.
            _ = Ui.RunAsync(() => ((IDriverTestable)Devices.GetDeviceById(deviceId)).DeviceTest());
            // 200 polls 50 ms apart give the dialog about 10 s to become visible.
            for (var i = 0; i < 200; i++)
            {
                var form = await Ui.RunAsync(() => Application.OpenForms.OfType<frmBarcodeScanTest>().FirstOrDefault(f => f.Visible));
                if (form != null)
                {
                    return form;
                }
                await Task.Delay(50);
            }
            throw new TimeoutException("The Test dialog did not open");
        }

        public Task FillAndClickAsync(frmBarcodeScanTest form, string barcode, string gate, string button) => Ui.RunAsync(() =>
        {
            Field<TextBox>(form, "txtBarcode").Text = barcode;
            Field<TextBox>(form, "txtGateNo").Text = gate;
            Field<Button>(form, button).PerformClick();
        });
    }

    private readonly Till _till;
    private readonly PosPeer _pos;

    public SerialDevicesTests(Till till)
    {
        _till = till;
        _pos = till.Pos;
    }

    /// <summary>
    /// The Till is shared by every test in the class, so messages and keys left over from an
    /// earlier test are drained first.
    /// </summary>
    public async Task InitializeAsync()
    {
        while (_pos.Received.TryDequeue(out _))
        {
        }
        _till.Keyboard.Take();
        await WinFormsPostTarget.EnsureRunningAsync();
    }

    public Task DisposeAsync() => Task.CompletedTask;

    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    private static string Value(Message message, string name) => message.GetParameterValueOrNull(name);

    [Fact]
    public async Task Serial_reader_scan_reaches_the_POS_as_BARCODE_or_as_an_access_check_as_the_Devices_API_says()
    {
        _till.ReaderPort.Send("X42\\r");
        var barcode = await _pos.NextAsync(Reader);
        // A non-member scan has no scanner number and ISMEMBERNO False.
        Assert.Equal(("BARCODE", "X42", "", "False"), (barcode.Subject, Value(barcode, "BARCODENUMBER"), Value(barcode, "SCANNERNUMBER"), Value(barcode, "ISMEMBERNO")));

        // A member's barcode is access control; without a gate number it is not let in.
        _till.ReaderPort.Send("M100\\r");
        var check = await _pos.NextAsync(Reader);
        Assert.Equal(("ACCESSCONTROLCHECK", "M100", "No"), (check.Subject, Value(check, "BARCODENUMBER"), Value(check, "ALLOWED")));

        // The Test dialog's scan is a scan too.
        var form = await _till.OpenTestFormAsync(Reader);
        await _till.FillAndClickAsync(form, "T7", "", "btnBarcodeTest");
        var tested = await _pos.NextAsync(Reader);
        Assert.Equal(("BARCODE", "T7"), (tested.Subject, Value(tested, "BARCODENUMBER")));
    }

    [Fact]
    public async Task Keyboard_wedge_turns_a_fast_burst_that_fits_the_masks_into_BARCODE_and_types_everything_else_on()
    {
        var keyboard = _till.Keyboard;
        keyboard.Send("SCAN M55\\r");
        var barcode = await _pos.NextAsync(Wedge);
        Assert.Equal(("BARCODE", "M55"), (barcode.Subject, Value(barcode, "BARCODENUMBER")));

        // Typed by hand, or scanned but not fitting InputMask L00 or CharacterMask [0-9A-Z]: the keys go on.
        var typed = "";
        keyboard.Send("TYPE a1");
        // M5 is one digit short of InputMask L00, and m55 fails CharacterMask [0-9A-Z], so both
        // are typed on.
        keyboard.Send("SCAN M5\\r");
        keyboard.Send("SCAN m55\\r");
        // Keys can arrive across several Takes, so they are accumulated. 9 is "a1" (2) + "M5\r"
        // (3) + "m55\r" (4).
        await Waiting.UntilAsync(() => (typed += keyboard.Take()).Length >= 9);
        Assert.Equal("a1M5\rm55\r", typed);
        Assert.DoesNotContain(_pos.Received, m => m.DeviceId == Wedge);
    }

    [Fact]
    public async Task Nortech_scan_is_checked_at_its_gate_an_allowed_one_opens_it_and_OPENGATE_opens_the_gate_named()
    {
        _till.NortechPort.Send("R1:M100\\r");
        var check = await _pos.NextAsync(Nortech);
        Assert.Equal(("ACCESSCONTROLCHECK", "M100", "1", "Yes"), (check.Subject, Value(check, "BARCODENUMBER"), Value(check, "SCANNERNUMBER"), Value(check, "ALLOWED")));
        // GateOpenTime 3 is written as two digits after the gate number: gate 1 gives "G1:03\r".
        Assert.Equal("G1:03\r", await _till.NortechPort.ReceivedAsync("\r"));
        var opened = await _pos.NextAsync(Nortech);
        Assert.Equal(("GATEOPENED", "1"), (opened.Subject, Value(opened, "GATENUMBER")));

        await _pos.SendAsync(Nortech, "OPENGATE", ("GATENUMBER", "2"));
        Assert.Equal("G2:03\r", await _till.NortechPort.ReceivedAsync("\r"));

        var form = await _till.OpenTestFormAsync(Nortech);
        await _till.FillAndClickAsync(form, "", "2", "btnOpenGateTest");
        Assert.Equal("G2:03\r", await _till.NortechPort.ReceivedAsync("\r"));
    }

    [Fact]
    public async Task OPENGATE_reaches_the_gate_kicker_that_owns_the_gate_and_the_multi_kicker_opens_the_gate_named()
    {
        // Kicker 6 owns gate 1, so OPENGATE for gate 2 is answered by the kicker that owns gate 2
        // (Id 7, Kicker2Port).
        await _pos.SendAsync(Kicker, "OPENGATE", ("GATENUMBER", "2"));
        Assert.Equal("o", await _till.Kicker2Port.ReceivedAsync("o"));
        await _pos.SendAsync(Kicker, "OPENGATE", ("GATENUMBER", "1"));
        Assert.Equal("o", await _till.Kicker1Port.ReceivedAsync("o"));
        // Nothing else reached port 2, so gate 1 went only to kicker 6.
        Assert.Equal("", _till.Kicker2Port.Take());

        await _pos.SendAsync(Multi, "OPENGATE", ("GATENUMBER", "3"));
        Assert.Equal("g3\r\n", await _till.MultiPort.ReceivedAsync("\n"));
        // The release option does not change what is written: "o" for a kicker and "g<n>\r\n" for
        // the multi kicker.
        await _pos.SendAsync(Kicker, "OPENGATEWITHRELEASEOPTION", ("GATENUMBER", "1"), ("GATE_RELEASE_IMMEDIATELY", "True"));
        Assert.Equal("o", await _till.Kicker1Port.ReceivedAsync("o"));
        await _pos.SendAsync(Multi, "OPENGATEWITHRELEASEOPTION", ("GATENUMBER", "5"), ("GATE_RELEASE_IMMEDIATELY", "False"));
        Assert.Equal("g5\r\n", await _till.MultiPort.ReceivedAsync("\n"));
        var form = await _till.OpenTestFormAsync(Multi);
        await _till.FillAndClickAsync(form, "", "4", "btnOpenGateTest");
        Assert.Equal("g4\r\n", await _till.MultiPort.ReceivedAsync("\n"));

        // Kicker 7's DeviceTest writes at once without a dialog, so it is awaited. Only the gate 2
        // port receives.
        await _till.Ui.RunAsync(() => ((IDriverTestable)_till.Devices.GetDeviceById(7)).DeviceTest());
        Assert.Equal("o", await _till.Kicker2Port.ReceivedAsync("o"));
        Assert.Equal("", _till.Kicker1Port.Take());
    }

    [Fact]
    public async Task OPENDRAWER_sends_the_pop_code_bytes_as_configured_and_the_default_pop_code_is_a_code_list()
    {
        await _pos.SendAsync(Drawer, "OPENDRAWER");
        Assert.Equal("\u001bp\0\u0019\u00fa", await _till.DrawerPort.ReceivedAsync("\u00fa"));

        await _till.Ui.RunAsync(() => ((IDriverTestable)_till.Devices.GetDeviceById(Drawer)).DeviceTest());
        Assert.Equal("\u001bp\0\u0019\u00fa", await _till.DrawerPort.ReceivedAsync("\u00fa"));

        // An unconfigured drawer's default is 18 'P' characters followed by CR LF, 20 characters
        // in all.
        Assert.Equal(new string('P', 18) + "\r\n", new SerialTillDrawer().PopCodeAscii);
    }

    /// <summary>
    /// A driver made from the devices file and started on its own port, with what it raises.
    /// </summary>
    private sealed class Started<T> : IDisposable where T : Device, IDriver
    {
        public readonly SerialDeviceStandIn Port = new();
        public readonly T Driver;
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Raised = new();

        public Started(Func<string, string> deviceXml)
        {
            // Built with no service, so the driver stands alone, off the program and the hub.
            // Single requires deviceXml to hold exactly one device.
            Driver = (T)ConfigurationController.GetConfiguredDevices("<Devices>" + deviceXml(Port.PortName) + "</Devices>", true, null!).Single();
            var barcodes = (IProvidesBarcodes)Driver;
            barcodes.OnBarcodeReceived += (s, e) => Raised.Enqueue(e.Barcode + "@" + e.ScannerNumber);
            barcodes.OnBarcodeError += (s, e) => Raised.Enqueue("error: " + e.Message);
            // Handlers are attached before DeviceInitialize so that nothing raised once the port
            // opens is missed.
            Driver.DeviceInitialize();
        }

        public void Dispose()
        {
            Driver.DeviceTerminate();
            Port.Dispose();
        }
    }

    [Fact]
    public async Task Nortech_joins_partial_messages_drops_heartbeats_and_reports_malformed_messages()
    {
        using var nortech = new Started<DriverNortech>(port => $"<GateController Id='1' Driver='Nortech'><PortName>{port}</PortName></GateController>");

        // A lone "*" raises nothing. The 150 ms pause makes "R1:12" and "3" arrive as separate
        // reads, which must be joined into "123@1".
        nortech.Port.Send("*");
        nortech.Port.Send("R1:12");
        await Task.Delay(150);
        nortech.Port.Send("3\\r");
        Assert.Equal("123@1", await nortech.Raised.TakeAsync());

        // Asterisks around a report are dropped and gate "02" reads as 2, giving "45@2".
        nortech.Port.Send("*R02:4@5*\\r");
        Assert.Equal("45@2", await nortech.Raised.TakeAsync());

        // Text after a terminator is held until the next one arrives: "R4:8" is raised only once
        // "\r" follows.
        nortech.Port.Send("R3:7\\rR4:8");
        Assert.Equal("7@3", await nortech.Raised.TakeAsync());
        nortech.Port.Send("\\r");
        Assert.Equal("8@4", await nortech.Raised.TakeAsync());

        // Two whole reports in one read are raised one by one; another terminator is stripped too.
        nortech.Port.Send("R5:1\\rR6:2\\r");
        Assert.Equal("1@5", await nortech.Raised.TakeAsync());
        Assert.Equal("2@6", await nortech.Raised.TakeAsync());
        // The terminator is taken when data arrives, not fixed at start. It is set back to "\r"
        // because the malformed cases below end in "\r".
        nortech.Driver.TerminatingCharacter = "#";
        nortech.Port.Send("R7:3#");
        Assert.Equal("3@7", await nortech.Raised.TakeAsync());
        nortech.Driver.TerminatingCharacter = "\r";

        // Each malformed report raises one error naming its fault, not a barcode.
        foreach (var (sent, error) in new[] { ("X1:9\\r", "does not start with 'R'"), ("Rx:9\\r", "gate number not numeric"), ("R1\\r", "too short"), ("R1234\\r", "does not include colon") })
        {
            nortech.Port.Send(sent);
            Assert.Contains(error, await nortech.Raised.TakeAsync());
        }
    }

    [Fact]
    public async Task A_serial_reader_that_goes_away_ends_its_poll_with_a_log_line_and_the_other_devices_work_on()
    {
        var log = Path.Combine(SharedUtilities.GetApplicationDirectory(), "DeviceManager.log");
        // Only log text written after this point is searched, so a "BytesToRead" line from an
        // earlier run cannot satisfy the wait.
        var logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
        var gone = new Started<DriverSerialPortBarcodeReader>(port => $"<BarcodeScanner Id='1' Driver='SerialPort'><PortName>{port}</PortName><MaxTimeBetweenChars>50</MaxTimeBetweenChars></BarcodeScanner>");
        // The port vanishes under a running poll. gone is not in a using because the driver is
        // terminated after the port is already gone.
        gone.Port.Dispose();
        await Waiting.UntilAsync(() => File.Exists(log) && File.ReadAllText(log).Substring(logged).Contains("BytesToRead"));
        gone.Driver.DeviceTerminate();

        // The shared reader still delivers after the other reader's poll has ended.
        _till.ReaderPort.Send("X43\\r");
        Assert.Equal("X43", Value(await _pos.NextAsync(Reader), "BARCODENUMBER"));
    }

    [Fact]
    public async Task Serial_reader_joins_a_scan_strips_terminator_and_sentinels_and_splits_off_the_scanner_number()
    {
        using var reader = new Started<DriverSerialPortBarcodeReader>(port =>
            $"<BarcodeScanner Id='1' Driver='SerialPort'><PortName>{port}</PortName><TerminatingCharacter>\\r</TerminatingCharacter><MaxTimeBetweenChars>100</MaxTimeBetweenChars>" +
            "<SerialPortStartSentinel>[</SerialPortStartSentinel><SerialPortEndSentinel>]</SerialPortEndSentinel><ScannerNumberSeparator>|</ScannerNumberSeparator><ScannerNumber>9</ScannerNumber></BarcodeScanner>");

        // "[A1" and "23|2]\r" join to "A123|2"; the sentinels are stripped and the part after "|"
        // becomes the scanner number, giving "A123@2".
        reader.Port.Send("[A1");
        reader.Port.Send("23|2]\\r");
        Assert.Equal("A123@2", await reader.Raised.TakeAsync());

        reader.Port.Send("[B7]\\r");
        // With no separator in the scan, the configured ScannerNumber 9 is used.
        Assert.Equal("B7@9", await reader.Raised.TakeAsync());

        reader.Port.Send("C8");
        // No terminator follows "C8", so the read ends in an error instead of a barcode.
        Assert.Equal("error: Terminating character not received", await reader.Raised.TakeAsync());
    }
}
