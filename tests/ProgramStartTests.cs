using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.AspNetCore.SignalR.Client;
using Torrador.DeviceManager.Comms.Models;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Shared.TorradorDevice;
using Torrador.DeviceManager.UI;

namespace Torrador.DeviceManager.Tests;

public class ProgramStartTests : IClassFixture<ProgramStartTests.StandIn>
{
    /// <summary>
    /// Static, so the fixture's constructor and the test connecting at HubPort both get the same
    /// port.
    /// </summary>
    private static readonly int HubPort = FreePort();

    public class StandIn : DevicesApiStandIn
    {
        public StandIn() : base("--setup-token SETUP-OK", "--workstation " + Environment.MachineName, "--ws-port " + HubPort, "--gate 3")
        {
        }
    }

    private const string DevicesXml =
        "<Devices>" +
        "<TillDrawer Id='3' Driver='SerialTillDrawer'><PortName>/dev/ttyS93</PortName><PopCode>27,112,0,25,250</PopCode></TillDrawer>" +
        "<GateController Id='5' Driver='Nortech'><PortName>/dev/ttyS95</PortName><GateOpenTime>3</GateOpenTime><TerminatingCharacter>\\r</TerminatingCharacter></GateController>" +
        "<BarTender Id='7' Driver='BarTender'><Directory>/tmp</Directory></BarTender>" +
        "</Devices>";

    private readonly StandIn _api;

    public ProgramStartTests(StandIn api)
    {
        _api = api;
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick an unused port. The listener is stopped at once so that port is
        // left for the hub to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// GetType() is the runtime type, and GetField with NonPublic | Instance does not find private
    /// fields declared on a base class. A wrong name fails here with a NullReferenceException.
    /// </summary>
    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    [Fact]
    public void Devices_file_becomes_drivers_with_their_settings()
    {
        var devices = ConfigurationController.GetConfiguredDevices(DevicesXml, true, null!);

        Assert.Equal(new[] { 3, 5, 7 }, devices.Select(d => d.DeviceId));
        var drawer = Assert.IsType<DriverSerialTillDrawer>(devices.GetDeviceById(3));
        Assert.Equal(("/dev/ttyS93", "27,112,0,25,250"), (drawer.PortName, drawer.PopCode));
        var gate = Assert.IsType<DriverNortech>(devices.GetDeviceById(5));
        Assert.Equal(3, gate.GateOpenTime);
        Assert.IsType<DriverBarTender>(devices.GetDeviceById(7));
        // An empty Devices element gives an empty collection, not an error.
        Assert.Empty(ConfigurationController.GetConfiguredDevices("<Devices/>", true, null!));
    }

    [Fact]
    public void A_device_whose_element_does_not_fit_its_driver_or_that_names_no_known_driver_is_refused()
    {
        // The element name must fit the named driver; the refusal names the element.
        var mismatch = Assert.Throws<ConfigurationException>(() => ConfigurationController.GetConfiguredDevices("<Devices><Camera Id='1' Driver='Nortech'/></Devices>", true, null!));
        Assert.Contains("Camera", mismatch.Message);

        Assert.Throws<ConfigurationException>(() => ConfigurationController.GetConfiguredDevices("<Devices><Camera Id='1' Driver='Polaroid'/></Devices>", true, null!));
        // With false, a device naming an unknown driver is kept rather than refused.
        Assert.Single(ConfigurationController.GetConfiguredDevices("<Devices><Camera Id='1' Driver='Polaroid'/></Devices>", false, null!));
    }

    [Fact]
    public async Task Start_up_registers_reads_settings_starts_the_hub_and_answers_REQUESTDEVICES()
    {
        var store = new TorradorDeviceConfigurationService();
        // GetTempFileName creates only the path it returns, so the path with .json appended is new
        // and the store starts unregistered.
        store.Initialize(Path.GetTempFileName() + ".json");
        var service = new TorradorDeviceService(store, _api.Url, Path.GetTempFileName());
        var devices = ConfigurationController.GetConfiguredDevices(DevicesXml, true, service);

        using var ui = new UiThread();
        var main = await ui.RunAsync(() => new frmMain(devices, service));
        // As the window manager's first activation does; the registration dialog it opens is modal.
        _ = ui.RunAsync(() => main.GetType().GetMethod("FrmMain_Activated", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(main, new object?[] { null, EventArgs.Empty }));

        // Not registered: the registration dialog asks for a setup token.
        var registration = await UntilOpenAsync<frmDeviceRegistration>(ui);
        await ui.RunAsync(() => { Field<TextBox>(registration, "txtSetupToken").Text = "WRONG"; Field<Button>(registration, "btnRegister").PerformClick(); });
        await Waiting.UntilAsync(() => ui.RunAsync(() => Field<Label>(registration, "lblErrorMessage").Text).Result == "The setup token is not valid");
        await ui.RunAsync(() => { Field<TextBox>(registration, "txtSetupToken").Text = "SETUP-OK"; Field<Button>(registration, "btnRegister").PerformClick(); });
        var confirmation = await UntilOpenAsync<Form>(ui, f => f != registration && f != main && f.Text == "Device registered successfully");
        await ui.RunAsync(() => confirmation.Close());

        // Registered, the settings are read, the hub starts and the link is made: the splash goes.
        await Waiting.UntilAsync(() => ui.RunAsync(() => !main.Visible && Field<object>(main, "m_CustomClientProgram") != null).Result);
        Assert.True(store.GetRegisterationInfo()!.IsRegistered);
        Assert.True(service.BrowserConnectionEnabled);

        var pos = new HubConnectionBuilder().WithUrl($"http://127.0.0.1:{HubPort}/hubs/devicemanager?user=pos").Build();
        var received = new ConcurrentQueue<Message>();
        pos.On<DeviceHubEnvelope>("DeviceMessage", e => received.Enqueue(Message.Deserialize(e.Message!.Trim())));
        await pos.StartAsync();
        var request = new Message(-1, "REQUESTDEVICES");
        request.AddParameter("PROGRAMNAME", "pos");
        await pos.SendAsync("DeviceMessage", new DeviceHubEnvelope { SenderUser = "pos", Message = Message.Serialize(request) });

        var announced = new List<Message> { await received.TakeAsync(m => m.Subject == "NEWDEVICE") };
        announced.Add(await received.TakeAsync(m => m.Subject == "NEWDEVICE"));
        announced.Add(await received.TakeAsync(m => m.Subject == "NEWDEVICE"));
        // Arrival order is not asserted, so the pairs are sorted by ID. The IDs are single digits,
        // so "3", "5", "7" sort the same as strings and as numbers.
        Assert.Equal(new[] { ("3", "SerialTillDrawer"), ("5", "Nortech"), ("7", "BarTender") },
            announced.Select(m => (m.GetParameterValueOrNull("ID"), m.GetParameterValueOrNull("DRIVER"))).OrderBy(d => d.Item1));

        await pos.DisposeAsync();
        await ui.RunAsync(() => main.Close());
    }

    [Fact]
    public async Task The_communication_log_disposes_the_items_it_drops()
    {
        using var ui = new UiThread();
        var (oldestDisposed, kept) = await ui.RunAsync(() =>
        {
            using var log = new ctlCommunicationLog();
            var items = Field<Panel>(log, "pnlLogItems").Controls;
            log.AddMessage(new Message(1, "BARCODE"), false);
            var oldest = items[0];
            // One item plus 100 more makes 101, so a log that keeps 100 must drop exactly the
            // first one.
            for (var i = 0; i < 100; i++)
            {
                log.AddMessage(new Message(1, "BARCODE"), true);
            }
            // Both values are read inside the using scope: disposing the log afterwards disposes
            // every item it holds, and oldest would then read as disposed whether or not the log
            // dropped it.
            return (oldest.IsDisposed, items.Count);
        });

        Assert.Equal((true, 100), (oldestDisposed, kept));
    }

    [Fact]
    public void Edited_devices_are_saved_to_the_devices_file_once_a_refused_duplicate_Id_is_corrected()
    {
        // File.Delete does not throw when the file is absent. Deleting it first means the reload
        // below can only read what the save wrote.
        File.Delete(Shared.SharedUtilities.GetDevicesFileName());

        // Saving ends the application (Application.Exit), so it runs in a domain of its own. The domain
        // is left loaded: under Mono, unloading a domain that ran WinForms can leave the next test's
        // forms hanging.
        AppDomain.CreateDomain("save", null, AppDomain.CurrentDomain.SetupInformation).DoCallBack(SaveEditedDevices);

        var reloaded = ConfigurationController.GetConfiguredDevices(File.ReadAllText(Shared.SharedUtilities.GetDevicesFileName()), true, null!);
        // Saved order is not asserted, so the Ids are sorted.
        Assert.Equal(new[] { 3, 5, 7 }, reloaded.Select(d => d.DeviceId).OrderBy(i => i));
        // The ampersand has to be escaped on save and read back on load for the directory to
        // match.
        Assert.Equal("/tmp/R&D labels", ((Devices.BarTender)reloaded.GetDeviceById(7)).Directory);
        Assert.Equal(3, ((Devices.Nortech)reloaded.GetDeviceById(5)).GateOpenTime);
    }

    [Fact]
    public async Task The_devices_text_editor_stays_open_with_its_text_when_the_XML_is_invalid()
    {
        File.WriteAllText(Shared.SharedUtilities.GetDevicesFileName(), DevicesXml);
        using var ui = new UiThread();
        var editor = await ui.RunAsync(() => { var f = new frmEditDevicesText(); f.Configure(); return f; });
        var shown = ui.RunAsync(() => editor.ShowDialog());
        await Waiting.UntilAsync(() => ui.RunAsync(() => editor.Visible).Result);

        // PerformClick opens a modal message box and does not return until it closes, so this call
        // is not awaited.
        _ = ui.RunAsync(() => { Field<RichTextBox>(editor, "txtDevicesXML").Text = "<Devices>"; Field<Button>(editor, "btnOK").PerformClick(); });
        var invalid = await UntilOpenAsync<Form>(ui, f => f.Text == "Invalid XML");
        await ui.RunAsync(() => invalid.Close());
        // Gives the editor time to close if it were going to; the next assertion relies on it
        // still being shown.
        await Task.Delay(1000);

        Assert.False(shown.IsCompleted);
        Assert.Equal("<Devices>", await ui.RunAsync(() => Field<RichTextBox>(editor, "txtDevicesXML").Text));
        await ui.RunAsync(() => editor.Close());
        // A modal form closed without a DialogResult set returns Cancel from ShowDialog.
        Assert.Equal(DialogResult.Cancel, await shown);
    }

    private static void SaveEditedDevices()
    {
        var devices = ConfigurationController.GetConfiguredDevices(DevicesXml, true, null!);
        using var ui = new UiThread();
        var editor = ui.RunAsync(() => { var f = new frmEditDevices(); f.Configure(devices); f.Show(); return f; }).Result;
        ((Devices.BarTender)devices.GetDeviceById(7)).Directory = "/tmp/R&D labels";

        // Nortech's Id typed as the drawer's is refused; typed back, the next Save writes.
        var list = Field<ListBox>(editor, "listBox1");
        // Only the enabled entry for Id 5 is selected; the list may hold other entries for the
        // same device.
        ui.RunAsync(() => list.SelectedItem = list.Items.OfType<DeviceData>().Single(d => d.Enabled && d.Device.DeviceId == 5)).Wait();
        Form SaveWithNortechId(string id, string answer)
        {
            _ = ui.RunAsync(() =>
            {
                Field<NumericUpDown>(Field<Panel>(editor, "pnlDeviceEdit").Controls[0], "numDeviceId").Text = id;
                Field<Button>(editor, "btnSave").PerformClick();
            });
            // Blocks until the message box with the expected title opens. This method is
            // synchronous because DoCallBack takes no async delegate.
            return UntilOpenAsync<Form>(ui, f => f.Text == answer).Result;
        }
        var refused = SaveWithNortechId("3", "Duplicate Device Ids");
        ui.RunAsync(() => refused.Close()).Wait();
        var saved = SaveWithNortechId("5", "Settings Saved");
        ui.RunAsync(() => saved.Close()).Wait();
        // The application exits: its forms are disposed.
        Waiting.UntilAsync(() => editor.IsDisposed).Wait();
    }

    /// <summary>
    /// With match null, the first open form of type T is returned. Application.OpenForms is read on
    /// the UI thread.
    /// </summary>
    private static async Task<T> UntilOpenAsync<T>(UiThread ui, Func<T, bool>? match = null) where T : Form
    {
        T? found = null;
        await Waiting.UntilAsync(() => (found = ui.RunAsync(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => match == null || match(f))).Result) != null);
        return found!;
    }

    /// <summary>
    /// The property names must match the hub's payload for SignalR to bind it. TargetUser is left
    /// null when sending.
    /// </summary>
    private class DeviceHubEnvelope
    {
        public string? SenderUser { get; set; }
        public string? TargetUser { get; set; }
        public string? Message { get; set; }
    }
}
