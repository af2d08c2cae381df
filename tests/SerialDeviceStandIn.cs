using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Runs stubs/serial_device.py: a serial device on a pty linked at a port path Mono lists (e.g.
/// /dev/ttyS90). Its shim (stubs/serial_pty_shim.c) is loaded into this process once, as LD_PRELOAD
/// does for the program, so SerialPort can open the pty here.
/// </summary>
public sealed class SerialDeviceStandIn : IDisposable
{
    private static readonly object ShimLock = new();
    private static bool _shimLoaded;

    private readonly Process _process;
    private readonly List<byte> _received = new();

    public SerialDeviceStandIn(params string[] arguments)
    {
        var script = Path.Combine(DevicesApiStandIn.RepositoryRoot, "stubs", "serial_device.py");
        _process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" " + string.Join(" ", arguments))
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        })!;
        PortName = ReadValue("PORT");
        LoadShim(ReadValue("SHIM"));
        new Thread(Read) { IsBackground = true, Name = "Serial stand-in " + PortName }.Start();
    }

    public string PortName { get; }

    /// <summary>
    /// Writes to the port as the device does; backslash escapes as on the stand-in's input.
    /// </summary>
    public void Send(string escaped)
    {
        _process.StandardInput.WriteLine(escaped);
        _process.StandardInput.Flush();
    }

    /// <summary>
    /// Waits until the device has read the given text (one character per byte) and returns all it
    /// read since the last call.
    /// </summary>
    public async Task<string> ReceivedAsync(string expected)
    {
        await Waiting.UntilAsync(() => Take(false).Contains(expected));
        return Take(true);
    }

    /// <summary>
    /// All the device has read since the last call.
    /// </summary>
    public string Take(bool clear = true)
    {
        lock (_received)
        {
            var text = Encoding.GetEncoding(28591).GetString(_received.ToArray());
            if (clear)
            {
                _received.Clear();
            }
            return text;
        }
    }

    private string ReadValue(string name)
    {
        var line = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("serial_device.py did not start");
        if (!line.StartsWith(name + " "))
        {
            throw new InvalidOperationException("serial_device.py: " + line);
        }
        return line.Substring(name.Length + 1);
    }

    private void Read()
    {
        string? line;
        while ((line = _process.StandardOutput.ReadLine()) != null)
        {
            var parts = line.Split(' ');
            if (parts[0] == "RECV")
            {
                lock (_received)
                {
                    for (var i = 0; i < parts[1].Length; i += 2)
                    {
                        _received.Add(Convert.ToByte(parts[1].Substring(i, 2), 16));
                    }
                }
            }
        }
    }

    [DllImport("libdl.so.2")]
    private static extern IntPtr dlopen(string file, int mode);

    [DllImport("libdl.so.2")]
    private static extern IntPtr dlsym(IntPtr handle, string name);

    private delegate int Patch();

    private static void LoadShim(string path)
    {
        lock (ShimLock)
        {
            if (_shimLoaded)
            {
                return;
            }
            const int RTLD_NOW = 2;
            var handle = dlopen(path, RTLD_NOW);
            var patch = handle == IntPtr.Zero ? IntPtr.Zero : dlsym(handle, "torrador_shim_patch");
            if (patch == IntPtr.Zero || ((Patch)Marshal.GetDelegateForFunctionPointer(patch, typeof(Patch)))() != 1)
            {
                throw new InvalidOperationException("The serial shim " + path + " did not load");
            }
            _shimLoaded = true;
        }
    }

    public void Dispose()
    {
        // End of input ends the stand-in, which removes its port link.
        try
        {
            _process.StandardInput.Close();
        }
        catch (IOException)
        {
        }
        if (!_process.WaitForExit(3000))
        {
            _process.Kill();
        }
        _process.Dispose();
    }
}
