using System.Diagnostics;
using Microsoft.AspNetCore.SignalR.Client;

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

/// <summary>
/// The point-of-sale client on the hub: sends messages as the till program does and keeps every
/// message the Device Manager sends it.
/// </summary>
public sealed class AccessControlPos : IAsyncDisposable
{
    private class Envelope
    {
        public string? SenderUser { get; set; }
        public string? TargetUser { get; set; }
        public string? Message { get; set; }
    }

    private readonly HubConnection _connection;
    private readonly List<Message> _received = new();

    public AccessControlPos(string hubUrl)
    {
        _connection = new HubConnectionBuilder().WithUrl(hubUrl + "hubs/devicemanager?user=pos").Build();
        _connection.On<Envelope>("DeviceMessage", e =>
        {
            lock (_received)
            {
                _received.Add(Message.Deserialize(e.Message!.Trim()));
            }
        });
    }

    public Task StartAsync() => _connection.StartAsync();

    public Task SendAsync(int deviceId, string subject, params (string Name, string Value)[] parameters)
    {
        var message = new Message(deviceId, subject);
        foreach (var (name, value) in parameters)
        {
            message.AddParameter(name, value);
        }
        return _connection.SendAsync("DeviceMessage", new Envelope { SenderUser = "pos", Message = Message.Serialize(message) });
    }

    public List<Message> Received
    {
        get
        {
            lock (_received)
            {
                return _received.ToList();
            }
        }
    }

    /// <summary>
    /// The first message received (so far or within 10 s) from this device with this subject whose
    /// parameters hold the given values.
    /// </summary>
    public async Task<Message> ReceivedAsync(int deviceId, string subject, params (string Name, string Value)[] parameters)
    {
        Message? found = null;
        await Waiting.UntilAsync(() => (found = Received.FirstOrDefault(m => m.DeviceId == deviceId && m.Subject == subject
            && parameters.All(p => m.GetParameterValueOrNull(p.Name) == p.Value))) != null);
        return found!;
    }

    public ValueTask DisposeAsync() => _connection.DisposeAsync();
}
