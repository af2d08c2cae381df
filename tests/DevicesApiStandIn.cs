using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Runs stubs/devices_api.py on a free loopback port for one test class.
/// </summary>
public class DevicesApiStandIn : IDisposable
{
    private readonly ScriptStandIn _script;

    public DevicesApiStandIn(params string[] arguments)
    {
        // Port 0 lets the script pick a free port. The arguments are joined with spaces, so one
        // entry such as "--setup-token X" can carry both a flag and its value.
        _script = new ScriptStandIn("devices_api.py", "--port 0 " + string.Join(" ", arguments));
        Url = "http://127.0.0.1:" + _script.Port + "/";
    }

    public string Url { get; }

    public static string RepositoryRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walk up from the test binaries' folder to the first ancestor holding
            // stubs/devices_api.py. At the filesystem root Parent is null, which throws.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "devices_api.py")))
            {
                dir = dir.Parent ?? throw new InvalidOperationException("stubs/devices_api.py not found");
            }
            return dir.FullName;
        }
    }

    /// <summary>A device service registered with this stand-in by the setup token, its settings read.</summary>
    public async Task<TorradorDeviceService> RegisterAsync(string setupToken)
    {
        var store = new TorradorDeviceConfigurationService();
        // GetTempFileName creates an empty file. The store is given that name plus ".json", which
        // is a different path.
        store.Initialize(Path.GetTempFileName() + ".json");
        var service = new TorradorDeviceService(store, Url, Path.GetTempFileName());
        await service.RegisterDeviceAsync(Environment.MachineName, setupToken);
        await service.InitializeSettingsAsync();
        return service;
    }

    public async Task<string> GetAsync(string path)
    {
        using var client = new HttpClient();
        return await client.GetStringAsync(Url + path);
    }

    public void Dispose() => _script.Dispose();
}
