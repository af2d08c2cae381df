using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR.Client;
using Torrador.DeviceManager.Devices;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// The point-of-sale client on the hub, as the till program connects: what it receives is queued
/// to be taken, and kept in order to be searched.
/// </summary>
public sealed class PosPeer : IAsyncDisposable
{
    private class Envelope
    {
        public string? SenderUser { get; set; }
        public string? TargetUser { get; set; }
        public string? Message { get; set; }
    }

    private readonly HubConnection _connection;
    private readonly List<Message> _history = new();

    public PosPeer(string hubUrl)
    {
        _connection = new HubConnectionBuilder().WithUrl(hubUrl + "hubs/devicemanager?user=pos").Build();
        _connection.On<Envelope>("DeviceMessage", e =>
        {
            var message = Message.Deserialize(e.Message!.Trim());
            lock (_history)
            {
                _history.Add(message);
            }
            Received.Enqueue(message);
        });
    }

    public ConcurrentQueue<Message> Received { get; } = new();

    /// <summary>Every message received so far, in order.</summary>
    public List<Message> History
    {
        get
        {
            lock (_history)
            {
                return _history.ToList();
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
        await Waiting.UntilAsync(() => (found = History.FirstOrDefault(m => m.DeviceId == deviceId && m.Subject == subject
            && parameters.All(p => m.GetParameterValueOrNull(p.Name) == p.Value))) != null);
        return found!;
    }

    /// <summary>Connects and says CONNECT, as the till program does, until the program acknowledges.</summary>
    public async Task ConnectAsync()
    {
        await _connection.StartAsync();
        await SendAsync(-1, "CONNECT", ("PROGRAMNAME", "pos"));
        await Received.TakeAsync(m => m.Subject == "CONNECTACKNOWLEDGE");
    }

    public Task SendAsync(int deviceId, string subject, params (string Name, string Value)[] parameters)
    {
        var message = new Message(deviceId, subject);
        foreach (var (name, value) in parameters)
        {
            message.AddParameter(name, value);
        }
        return _connection.SendAsync("DeviceMessage", new Envelope { SenderUser = "pos", Message = Message.Serialize(message) });
    }

    /// <summary>
    /// A REQUESTPAYMENT with every parameter the program reads.
    /// </summary>
    public Task RequestPaymentAsync(int deviceId, decimal amount, string reference, bool refund = false, bool notPresent = false) =>
        SendAsync(deviceId, "REQUESTPAYMENT", ("MERCHANTACCOUNTNUMBER", "001"), ("MERCHANTREFERENCE", reference),
            ("AMOUNT", amount.ToString(System.Globalization.CultureInfo.InvariantCulture)), ("CASHBACKAMOUNT", "0"),
            ("REFUND", refund.ToString()), ("OFFLINE", "false"), ("FORCEONLINE", "false"), ("CARDHOLDERNOTPRESENT", notPresent.ToString()),
            ("AUTHORISEONLY", "false"), ("CONTINUOUSAUTHORITY", "false"), ("RECOVEREDTRANSACTION", "false"), ("ALLOWZEROVALUE", "false"),
            ("UNATTENDEDDEVICE", "false"), ("ELECTRONICCOMMERCE", "false"), ("ALLOWCNPBETTING", "false"), ("ACCOUNTID", ""));

    /// <summary>
    /// The next message the program sends about this device.
    /// </summary>
    public Task<Message> NextAsync(int deviceId) => Received.TakeAsync(m => m.DeviceId == deviceId);

    public ValueTask DisposeAsync() => _connection.DisposeAsync();
}

/// <summary>
/// A receipt printer that keeps what it is given to print.
/// </summary>
public class RecordingReceiptPrinter : ReceiptPrinter
{
    public ConcurrentQueue<string> Printed { get; } = new();

    public override void PrintText(string text) => Printed.Enqueue(text);
}
