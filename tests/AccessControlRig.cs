using System.Diagnostics;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Runs a device stand-in from stubs/ (a python script) on a free loopback port. Its first output
/// line (LISTENING port) gives the port; every later line it prints, on standard output or
/// standard error, is kept, and commands go to it on standard input.
/// </summary>
public sealed class AccessControlStandIn : IDisposable
{
    private readonly Process _process;
    private readonly List<string> _lines = new();

    public AccessControlStandIn(string script, string arguments)
    {
        var path = Path.Combine(DevicesApiStandIn.RepositoryRoot, "stubs", script);
        _process = Process.Start(new ProcessStartInfo("python3", $"\"{path}\" --port 0 {arguments}")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        var first = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException(script + " did not start");
        Port = int.Parse(first.Split(' ')[1]);
        var output = _process.StandardOutput;
        new Thread(() =>
        {
            string? line;
            while ((line = output.ReadLine()) != null)
            {
                Keep(line);
            }
        }) { IsBackground = true }.Start();
        _process.ErrorDataReceived += (s, e) => Keep(e.Data);
        _process.BeginErrorReadLine();
    }

    public int Port { get; }

    public void Send(string command)
    {
        _process.StandardInput.WriteLine(command);
        _process.StandardInput.Flush();
    }

    public List<string> Lines
    {
        get
        {
            lock (_lines)
            {
                return _lines.ToList();
            }
        }
    }

    /// <summary>The first line printed (so far or within 10 s) that contains every one of the texts.</summary>
    public async Task<string> SeenAsync(params string[] texts)
    {
        string? found = null;
        await Waiting.UntilAsync(() => (found = Lines.FirstOrDefault(l => texts.All(l.Contains))) != null);
        return found!;
    }

    private void Keep(string? line)
    {
        if (line != null)
        {
            lock (_lines)
            {
                _lines.Add(line);
            }
        }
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
