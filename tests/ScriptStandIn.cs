using System.Diagnostics;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Runs a device or terminal stand-in from stubs/ (a python script). Its first output line
/// (LISTENING port, or CONNECTED) is kept apart; every later line it prints, on standard output or
/// standard error, is kept, and commands go to it on standard input.
/// </summary>
public sealed class ScriptStandIn : IDisposable
{
    private readonly Process _process;
    private readonly List<string> _lines = new();

    public ScriptStandIn(string script, string arguments)
    {
        var path = Path.Combine(DevicesApiStandIn.RepositoryRoot, "stubs", script);
        _process = Process.Start(new ProcessStartInfo("python3", $"\"{path}\" {arguments}")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        FirstLine = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException(script + " did not start");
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

    public string FirstLine { get; }

    public int Port => int.Parse(FirstLine.Split(' ')[1]);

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
