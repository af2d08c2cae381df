using System.Diagnostics;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Runs stubs/devices_api.py on a free loopback port for one test class.
/// </summary>
public class DevicesApiStandIn : IDisposable
{
    private readonly Process _process;

    public DevicesApiStandIn(params string[] arguments)
    {
        var script = Path.Combine(RepositoryRoot, "stubs", "devices_api.py");
        var info = new ProcessStartInfo("python3", $"\"{script}\" --port 0 " + string.Join(" ", arguments))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };

        _process = Process.Start(info)!;
        var line = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The Devices API stand-in did not start");
        Url = "http://127.0.0.1:" + line.Split(' ')[1] + "/";
    }

    public string Url { get; }

    public static string RepositoryRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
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

    public void Dispose()
    {
        if (!_process.HasExited)
        {
            _process.Kill();
        }
        _process.Dispose();
    }
}
