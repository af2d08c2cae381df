using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// CUPS printers for one test class: stubs/printers.sh starts the scheduler when needed and makes a
/// raw queue per printer, each sending its jobs to a loopback listener here (as a network printer's
/// raw port takes them), so each job can be read back. The queues go when the class is done.
/// </summary>
public sealed class PrinterQueues : IDisposable
{
    private readonly Dictionary<string, Printer> _printers = new();

    public PrinterQueues()
    {
        var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        foreach (var role in new[] { "Receipt", "ReceiptImage", "Card" })
        {
            _printers[role] = new Printer($"Test{role}_{tag}");
        }

        var queues = string.Join(" ", _printers.Values.Select(p => p.Name + "=" + p.Port));
        var (exitCode, output) = Run("sh", $"\"{Path.Combine(DevicesApiStandIn.RepositoryRoot, "stubs", "printers.sh")}\" {queues}");
        if (exitCode != 0)
        {
            throw new InvalidOperationException("stubs/printers.sh failed: " + output);
        }
    }

    public Printer this[string role] => _printers[role];

    /// <summary>
    /// Runs a program and waits for it; its exit code and what it wrote.
    /// </summary>
    public static (int ExitCode, string Output) Run(string program, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(program, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
        })!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit(60000);
        return (process.ExitCode, output + error.Result);
    }

    public void Dispose()
    {
        foreach (var printer in _printers.Values)
        {
            Run("lpadmin", "-x " + printer.Name);
            printer.Dispose();
        }
    }

    /// <summary>
    /// A printer on a free loopback port: each connection is one job.
    /// </summary>
    public sealed class Printer : IDisposable
    {
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

        public Printer(string name)
        {
            Name = name;
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = Task.Run(ReceiveAsync);
        }

        public string Name { get; }

        public int Port { get; }

        public ConcurrentQueue<byte[]> Jobs { get; } = new();

        private async Task ReceiveAsync()
        {
            try
            {
                while (true)
                {
                    using var client = await _listener.AcceptTcpClientAsync();
                    using var job = new MemoryStream();
                    await client.GetStream().CopyToAsync(job);
                    if (job.Length > 0)
                    {
                        Jobs.Enqueue(job.ToArray());
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose() => _listener.Stop();
    }
}
