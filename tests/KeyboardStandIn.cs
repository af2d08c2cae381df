using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Torrador.DeviceManager.Drivers;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Runs stubs/keyboard_peer.py, the keyboard (and scanner) and focused window behind the keyboard
/// hook stand-in (stubs/User32.cs), and points the stand-in at it; keeps what the window is typed.
/// </summary>
public sealed class KeyboardStandIn : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _typed = new();

    public KeyboardStandIn()
    {
        var script = Path.Combine(DevicesApiStandIn.RepositoryRoot, "stubs", "keyboard_peer.py");
        _process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" --port 0")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        })!;
        var line = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("keyboard_peer.py did not start");
        Environment.SetEnvironmentVariable(User32.PeerVariable, "127.0.0.1:" + line.Split(' ')[1]);
        new Thread(Read) { IsBackground = true, Name = "Keyboard stand-in" }.Start();
    }

    private void Read()
    {
        string? line;
        while ((line = _process.StandardOutput.ReadLine()) != null)
        {
            if (line.StartsWith("TYPED "))
            {
                lock (_typed)
                {
                    _typed.Append(Regex.Unescape(line.Substring(7, line.Length - 8)));
                }
            }
        }
    }

    /// <summary>
    /// "SCAN text" (a scanner's speed) or "TYPE text" (a person's), backslash escapes in text.
    /// </summary>
    public void Send(string command)
    {
        _process.StandardInput.WriteLine(command);
        _process.StandardInput.Flush();
    }

    /// <summary>
    /// What the focused window has been typed since the last call.
    /// </summary>
    public string Take()
    {
        lock (_typed)
        {
            var text = _typed.ToString();
            _typed.Clear();
            return text;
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
