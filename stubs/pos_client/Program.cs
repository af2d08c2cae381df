// Stand-in for the point-of-sale client on the Device Manager's local SignalR hub. It connects as a
// hub user (default "pos"), sends each message it is given as a DeviceMessage envelope holding the
// Message XML, and prints every message it receives.
//
//   dotnet run --project stubs/pos_client -- [--url http://127.0.0.1:40789/] [--user pos] [MESSAGE ...]
//
// A MESSAGE is "SUBJECT[@deviceid] NAME=VALUE ..." (e.g. "CONNECT PROGRAMNAME=pos", "OPENDRAWER@3",
// "OPENGATE@2 GATENUMBER=1"); the given ones are sent first, then one per line from standard input.
// Received messages print as "RECV deviceid SUBJECT { NAME=VALUE, }".
using Microsoft.AspNetCore.SignalR.Client;
using Torrador.DeviceManager.Comms.Models;

var url = "http://127.0.0.1:40789/";
var user = "pos";
var toSend = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--url") url = args[++i];
    else if (args[i] == "--user") user = args[++i];
    else toSend.Add(args[i]);
}

var connection = new HubConnectionBuilder().WithUrl(new Uri(new Uri(url), "hubs/devicemanager?user=" + user)).Build();
connection.On<Envelope>("DeviceMessage", envelope =>
{
    var message = Message.Deserialize(envelope.Message!.Substring(envelope.Message.IndexOf("<message", StringComparison.Ordinal)));
    Console.WriteLine($"RECV {message.DeviceId} {message}");
});
connection.On<Disconnected>("ClientDisconnectedMessage", m => Console.WriteLine($"DISCONNECTED {m.User} {m.Message}"));
connection.Closed += e => { Console.WriteLine("CLOSED " + e?.Message); Environment.Exit(1); return Task.CompletedTask; };

await connection.StartAsync();
Console.WriteLine("CONNECTED " + user);

async Task SendAsync(string line)
{
    var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0) return;
    var head = parts[0].Split('@');
    var message = new Message(head.Length > 1 ? int.Parse(head[1]) : -1, head[0]);
    foreach (var p in parts.Skip(1))
    {
        var eq = p.IndexOf('=');
        message.AddParameter(p[..eq], p[(eq + 1)..]);
    }
    await connection.SendAsync("DeviceMessage", new Envelope { SenderUser = user, SenderDateTimeUtc = DateTime.UtcNow, Message = Message.Serialize(message) });
    Console.WriteLine($"SENT {message.DeviceId} {message}");
}

foreach (var line in toSend) await SendAsync(line);
string? input;
while ((input = Console.ReadLine()) != null) await SendAsync(input);
await Task.Delay(Timeout.Infinite);

class Envelope
{
    public string? SenderUser { get; set; }
    public string? TargetUser { get; set; }
    public DateTime SenderDateTimeUtc { get; set; }
    public string? Message { get; set; }
}

class Disconnected
{
    public string? User { get; set; }
    public string? Message { get; set; }
}
