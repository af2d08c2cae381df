using System.Collections.Concurrent;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// The program as it runs for the camera and scanner jobs: the devices made from a devices file by
/// ConfigurationController, a DeviceManagerProgram on a WinForms thread linked through its own hub
/// (settings from the Devices API stand-in), a POS peer on that hub, and two upload stand-ins (one
/// that takes anything, one that takes at most 1000 bytes).
/// </summary>
public sealed class PhotoAndScanRig : IAsyncLifetime
{
    public const int Vfw = 1, DirectShow = 2, Wia = 3, Selector = 4, Scanner = 5, MissingCamera = 6;

    private const string DevicesXml =
        "<Devices>" +
        "<Camera Id='1' Driver='VFW'><VfwDeviceNumber>0</VfwDeviceNumber><FrameRate>25</FrameRate><ResolutionWidth>640</ResolutionWidth><ResolutionHeight>480</ResolutionHeight>" +
        "<ViewFinderWidth>240</ViewFinderWidth><ViewFinderHeight>300</ViewFinderHeight><DisplayViewFinder>Y</DisplayViewFinder><AutoReset>Y</AutoReset></Camera>" +
        "<Camera Id='2' Driver='DirectShow'><VideoDeviceNumber>0</VideoDeviceNumber><ResolutionWidth>640</ResolutionWidth><ResolutionHeight>480</ResolutionHeight><VideoBitsPerPixel>24</VideoBitsPerPixel></Camera>" +
        "<Camera Id='3' Driver='WIA'/>" +
        "<Camera Id='4' Driver='PhotoSelector'/>" +
        "<DocumentScanner Id='5' Driver='DocumentScanner'><VideoDeviceNumber>0</VideoDeviceNumber><ResolutionWidth>400</ResolutionWidth><ResolutionHeight>300</ResolutionHeight><VideoBitsPerPixel>24</VideoBitsPerPixel></DocumentScanner>" +
        "<Camera Id='6' Driver='DirectShow'><VideoDeviceNumber>1</VideoDeviceNumber></Camera>" +
        "</Devices>";

    private HubProgram? _hub;
    private DevicesApiStandIn? _api;
    private PosPeer? _pos;

    public UiThread Ui { get; } = new UiThread();
    public DeviceCollection Devices { get; private set; } = null!;
    public DeviceManagerProgram Program { get; private set; } = null!;
    public ConcurrentQueue<Message> Received => _pos!.Received;
    public UploadStandIn Uploads { get; } = new UploadStandIn();
    public UploadStandIn SmallUploads { get; } = new UploadStandIn("--max-bytes 1000");

    public async Task InitializeAsync()
    {
        _hub = new HubProgram();
        _api = new DevicesApiStandIn("--setup-token SETUP-PHOTO", "--ws-port " + _hub.Port);

        var service = await _api.RegisterAsync("SETUP-PHOTO");

        Devices = ConfigurationController.GetConfiguredDevices(DevicesXml, true, service);
        Program = await Ui.StartProgramAsync(Devices, service);

        _pos = new PosPeer(_hub.Url);
        await _pos.ConnectAsync();
    }

    /// <summary>Sends a message from the POS to the program.</summary>
    public Task SendAsync(int deviceId, string subject, params (string Name, string Value)[] parameters) => _pos!.SendAsync(deviceId, subject, parameters);

    /// <summary>The next message the POS receives with one of the subjects.</summary>
    public Task<Message> NextAsync(params string[] subjects) => Received.TakeAsync(m => subjects.Contains(m.Subject));

    /// <summary>Waits for a form of the program's UI thread to be open and shown.</summary>
    public async Task<T> FormAsync<T>(Func<T, bool>? match = null) where T : Form
    {
        T? found = null;
        await Waiting.UntilAsync(() => (found = Ui.RunAsync(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => !f.InvokeRequired && f.Visible && (match == null || match(f)))).Result) != null);
        return found!;
    }

    /// <summary>A control of the form by name (the forms name their controls).</summary>
    public static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>Clicks a button on the UI thread; a click that opens a modal form returns when it closes.</summary>
    public Task ClickAsync(Control form, string button) => Ui.RunAsync(() => Find<Button>(form, button).PerformClick());

    public static Image Picture(Message photo) => Image.FromStream(new MemoryStream(Convert.FromBase64String(photo.GetParameterValueOrNull("PHOTODATA")!)));

    public async Task DisposeAsync()
    {
        if (_pos != null)
        {
            await _pos.DisposeAsync();
        }
        Ui.Dispose();
        _hub?.Dispose();
        _api?.Dispose();
        Uploads.Dispose();
        SmallUploads.Dispose();
    }
}

/// <summary>
/// Runs stubs/upload_server.py on a free loopback port and reads back what it kept.
/// </summary>
public sealed class UploadStandIn : IDisposable
{
    private readonly ScriptStandIn _script;

    public UploadStandIn(string arguments = "")
    {
        _script = new ScriptStandIn("upload_server.py", "--port 0 " + arguments);
        Url = "http://127.0.0.1:" + _script.Port + "/";
    }

    public string Url { get; }

    /// <summary>What was kept, as the stand-in lists it (JSON).</summary>
    public async Task<string> ListAsync()
    {
        using var client = new HttpClient();
        return await client.GetStringAsync(Url + "uploads");
    }

    public async Task<byte[]> FileAsync(int id)
    {
        using var client = new HttpClient();
        return await client.GetByteArrayAsync(Url + "uploads/" + id);
    }

    public void Dispose() => _script.Dispose();
}
