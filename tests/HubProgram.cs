using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Runs the hub program (built beside the Device Manager) on a free loopback port.
/// </summary>
public class HubProgram : IDisposable
{
    private readonly Process _process;

    public HubProgram()
    {
        // Bind port 0 so the OS picks a free port, then release it for the hub to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var hub = Directory.GetFiles(Path.Combine(DevicesApiStandIn.RepositoryRoot, "bin"), "Torrador.DeviceManager.Hub.dll", SearchOption.AllDirectories).First();
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{hub}\" {Port} \"\" \"\" {Process.GetCurrentProcess().Id}")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        })!;
        // Blocks until the hub writes its first line. Anything but "LISTENING <port>" counts as a
        // failed start.
        if (_process.StandardOutput.ReadLine() != "LISTENING " + Port)
        {
            throw new InvalidOperationException("The hub program did not start");
        }
    }

    public int Port { get; }

    public string Url => "http://127.0.0.1:" + Port + "/";

    public void Dispose()
    {
        // Kill throws on a process that has already exited.
        if (!_process.HasExited)
        {
            _process.Kill();
        }
        _process.Dispose();
    }
}
