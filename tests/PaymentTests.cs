using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Drivers.GlobalPaymentsUK;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// The payment terminals as the program joins them: devices from the devices XML, started as the
/// program starts them, DeviceManagerProgram in browser mode on the hub, and the POS on the hub;
/// each terminal (or its server) is its stand-in from stubs/.
/// </summary>
public class PaymentTests : IClassFixture<PaymentTests.Till>, IAsyncLifetime
{
    /// <summary>
    /// Device ids used both in the devices XML and in the POS messages.
    /// </summary>
    private const int Ocius = 11, Payware = 12, GlobalPayments = 13, Chase = 14, Capita = 15;

    public sealed class Till : IAsyncLifetime
    {
        public readonly HubProgram Hub = new();
        public DevicesApiStandIn Api = null!;
        public ScriptStandIn OciusServer = null!, PaywareServer = null!, ChaseTerminal = null!, CapitaGateway = null!, GlobalPaymentsTerminal = null!;
        public readonly UiThread Ui = new();
        public readonly RecordingReceiptPrinter Printer = new() { DeviceId = 19 };
        public DeviceCollection Devices = null!;
        public PosPeer Pos = null!;

        public async Task InitializeAsync()
        {
            Api = new DevicesApiStandIn("--setup-token SETUP-PAY", "--workstation " + Environment.MachineName, "--ws-port " + Hub.Port);
            // The amounts and references here drive the tests: 5.00 declines, 7.77 gets no answer,
            // and reference NOCARD refuses a token.
            OciusServer = new ScriptStandIn("ocius_server.py", "--port 0 --user 1234 --pin 5678 --decline-amount 5.00 --silent-amount 7.77 --decline-reference NOCARD --card-delay 0.1");
            PaywareServer = new ScriptStandIn("ocius_payware_server.py", "--txn-port 0 --status-port 0 --user U1 --password P1 --decline-amount 5.00 --card-delay 0.1 --step-delay 0.01");
            ChaseTerminal = new ScriptStandIn("chase_terminal.py", "--port 0 --decline-amount 5.00 --cancel-amount 6.66 --card-delay 0.1");
            CapitaGateway = new ScriptStandIn("capita_gateway.py", "--port 0 --site 1001 --decline-amount 5.00 --cancel-amount 6.66");
            // The host is built only to read the LAN address.
            var lanAddress = new GlobalPaymentsUKServiceHost("", 0).GetLocalIpAddress();
            // The pinpad host listens on the LAN address: these tests run in the till's test network.
            if (!IPAddress.Parse("10.77.0.1").Equals(lanAddress))
            {
                throw new InvalidOperationException("Run the payment tests inside stubs/till_lan.sh (the LAN address here is " + lanAddress + ")");
            }
            // Bind port 0 on the LAN address so the OS picks a free port for the pinpad host.
            var listener = new TcpListener(lanAddress, 0);
            listener.Start();
            var globalPaymentsPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The first line holds the ports: index 1 is the transaction port, index 2 the status
            // port.
            var paywarePorts = PaywareServer.FirstLine.Split(' ');
            // Ocius Timeout 2 is the 2 s timeout the Ocius tests rely on.
            var xml = "<Devices>" +
                $"<PaymentDevice Id='{Ocius}' Driver='Ocius'><IpAddress>127.0.0.1</IpAddress><IpPort>{OciusServer.Port}</IpPort><Timeout>2</Timeout></PaymentDevice>" +
                $"<PaymentDevice Id='{Payware}' Driver='OciusPayware'><IpAddress>127.0.0.1</IpAddress><TxnPort>{paywarePorts[1]}</TxnPort><StatusPort>{paywarePorts[2]}</StatusPort><Timeout>30</Timeout></PaymentDevice>" +
                $"<GlobalPaymentsUKPinpad Id='{GlobalPayments}' Driver='GlobalPaymentsUKPinpad'><IpPort>{globalPaymentsPort}</IpPort></GlobalPaymentsUKPinpad>" +
                $"<ChasePinpad Id='{Chase}' Driver='ChasePinpad'><IpAddress>127.0.0.1</IpAddress><IpPort>{ChaseTerminal.Port}</IpPort><Timeout>0</Timeout></ChasePinpad>" +
                $"<CapitaPinpad Id='{Capita}' Driver='CapitaPinpad'><SmartGatewayServiceUrl>http://127.0.0.1:{CapitaGateway.Port}/</SmartGatewayServiceUrl><SmartClientAddress>127.0.0.1</SmartClientAddress><SmartClientPort>8080</SmartClientPort></CapitaPinpad>" +
                "</Devices>";

            // Registered first because the service is passed into GetConfiguredDevices.
            var service = await Api.RegisterAsync("SETUP-PAY");

            // Devices are created and initialized on the UI thread. The recording printer is added
            // so receipts can be checked.
            Devices = await Ui.RunAsync(() =>
            {
                var devices = ConfigurationController.GetConfiguredDevices(xml, true, service);
                devices.Add(Printer);
                foreach (var driver in devices.OfType<IDriver>())
                {
                    driver.DeviceInitialize();
                }
                return devices;
            });
            // Started only after the drivers are initialized: it connects to the pinpad host at
            // this address and port.
            GlobalPaymentsTerminal = new ScriptStandIn("gpuk_terminal.py", $"--host {lanAddress} --port {globalPaymentsPort} --decline-amount 5.00 --signature-amount 7.00 --split-amount 2.22 --card-delay 0.1");
            await Ui.StartProgramAsync(Devices, service);

            Pos = new PosPeer(Hub.Url);
            await Pos.ConnectAsync();
        }

        public async Task DisposeAsync()
        {
            await Pos.DisposeAsync();
            await Ui.RunAsync(() =>
            {
                foreach (var driver in Devices.OfType<IDriver>())
                {
                    driver.DeviceTerminate();
                }
            });
            Ui.Dispose();
            foreach (var standIn in new IDisposable[] { GlobalPaymentsTerminal, OciusServer, PaywareServer, ChaseTerminal, CapitaGateway, Api, Hub })
            {
                standIn?.Dispose();
            }
        }
    }

    private readonly Till _till;
    private readonly PosPeer _pos;

    public PaymentTests(Till till)
    {
        _till = till;
        _pos = till.Pos;
    }

    public Task InitializeAsync()
    {
        // The fixture is shared, so drop messages left by earlier tests before NextAsync reads
        // this test's replies.
        while (_pos.Received.TryDequeue(out _))
        {
        }
        return Task.CompletedTask;
    }

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// "R" plus 10 hex characters, e.g. "R3f9a0c12b7", unique per call.
    /// </summary>
    private static string Reference() => "R" + Guid.NewGuid().ToString("N").Substring(0, 10);

    private async Task<Message> PayAsync(int deviceId, decimal amount, string subject, bool refund = false, string? reference = null)
    {
        await _pos.RequestPaymentAsync(deviceId, amount, reference ?? Reference(), refund);
        var result = await _pos.NextAsync(deviceId);
        Assert.True(result.Subject == subject, $"{subject} expected, {result} came");
        return result;
    }

    /// <summary>The card payment the program saved through the API (browser mode's SAVEPAYMENTDATA).</summary>
    private async Task<JToken> SavedPaymentAsync(string reference)
    {
        JToken? saved = null;
        // Polls the API's payment list until an entry with this MerchantRef appears. Result blocks
        // inside the predicate.
        await Waiting.UntilAsync(() => (saved = JArray.Parse(_till.Api.GetAsync("stub/payments").Result).FirstOrDefault(p => (string?)p["MerchantRef"] == reference)) != null);
        return saved!;
    }

    /// <summary>
    /// Invariant culture, so "12.50" parses as 12.50 under any culture.
    /// </summary>
    private static decimal Value(Message result) => decimal.Parse(result.GetParameterValueOrNull("TRANSACTIONVALUE")!, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads a private instance field by reflection. A renamed field fails with a null dereference.
    /// </summary>
    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    private async Task<T> OpenFormAsync<T>() where T : Form
    {
        T? found = null;
        // OpenForms is read on the UI thread. Only a visible form counts.
        await Waiting.UntilAsync(() => (found = _till.Ui.RunAsync(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)).Result) != null);
        return found!;
    }

    [Fact]
    public async Task Ocius_sale_refund_and_decline_follow_the_login()
    {
        // Logging out first makes the refusal independent of logins left by earlier tests.
        await _pos.SendAsync(Ocius, "PAYMENTLOGOUT");
        var refused = await PayAsync(Ocius, 12.50m, "PAYMENTREFUSED");
        Assert.Equal("-85", refused.GetParameterValueOrNull("TRANSACTIONRESULT"));

        await _pos.SendAsync(Ocius, "PAYMENTLOGIN", ("USERID", "1234"), ("PASSWORD", "5678"), ("OPTIONS", ""));
        var reference = Reference();
        var sale = await PayAsync(Ocius, 12.50m, "PAYMENTRECEIVED", reference: reference);
        Assert.Equal((12.50m, "22160001", "PIN VERIFIED"), (Value(sale), sale.GetParameterValueOrNull("TERMINALID"), sale.GetParameterValueOrNull("CUSTOMERVERIFICATIONMETHOD")));
        var saved = await SavedPaymentAsync(reference);
        Assert.Equal((true, "PURCHASE", "Ocius"), ((bool)saved["Approved"]!, (string?)saved["TranType"], (string?)saved["DeviceType"]));

        await PayAsync(Ocius, 3.00m, "PAYMENTRECEIVED", refund: true);
        // 5.00 is the server's decline amount.
        Assert.Equal("5", (await PayAsync(Ocius, 5.00m, "PAYMENTREFUSED")).GetParameterValueOrNull("TRANSACTIONRESULT"));
    }

    [Fact]
    public async Task Ocius_token_cancel_timeout_and_custom_command()
    {
        await _pos.SendAsync(Ocius, "PAYMENTLOGIN", ("USERID", "1234"), ("PASSWORD", "5678"), ("OPTIONS", ""));
        (string, string)[] Token(string reference) => new[] { ("MERCHANTACCOUNTNUMBER", "001"), ("MERCHANTREFERENCE", reference), ("CARDHOLDERNOTPRESENT", "true"), ("ACCOUNTID", "A1") };
        await _pos.SendAsync(Ocius, "REQUESTTOKEN", Token(Reference()));
        var token = await _pos.NextAsync(Ocius);
        Assert.Equal("TOKENGENERATED", token.Subject);
        Assert.StartsWith("TOK", token.GetParameterValueOrNull("GENERATEDTOKEN"));
        await _pos.SendAsync(Ocius, "REQUESTTOKEN", Token("NOCARD"));
        Assert.Equal("TOKENREFUSED", (await _pos.NextAsync(Ocius)).Subject);

        // A cancel while nothing runs is not kept for the next payment.
        await _pos.SendAsync(Ocius, "PAYMENTCANCEL");
        // The cancel sent while nothing ran does not affect this payment.
        await PayAsync(Ocius, 1.00m, "PAYMENTRECEIVED");

        // The server stays silent for 7.77: the POS cancels, or the 2 s timeout ends it.
        await _pos.RequestPaymentAsync(Ocius, 7.77m, Reference());
        // Gives the request time to reach the server before the cancel.
        await Task.Delay(600);
        await _pos.SendAsync(Ocius, "PAYMENTCANCEL");
        Assert.Equal("PAYMENTCANCELLED", (await _pos.NextAsync(Ocius)).Subject);
        // This 7.77 payment is not cancelled, so the Ocius 2 s timeout ends it.
        var timedOut = await PayAsync(Ocius, 7.77m, "PAYMENTERROR");
        Assert.Equal("Timeout", timedOut.GetParameterValueOrNull("ERRORMSG"));

        // The command is passed with its trailing CRLF.
        await _pos.SendAsync(Ocius, "REQUESTCUSTOMCOMMANDONPAYMENTDEVICE", ("COMMAND", "X,REPORT\r\n"));
        var callback = await _pos.NextAsync(Ocius);
        Assert.Equal(("CUSTOMCOMMANDONPAYMENTDEVICECALLBACK", "False"), (callback.Subject, callback.GetParameterValueOrNull("ISERROR")));
        await Waiting.UntilAsync(() => _till.OciusServer.Lines.Any(l => l.Contains("command < X,REPORT")));
    }

    [Fact]
    public async Task Ocius_reply_in_two_segments_under_a_decimal_comma_and_an_acknowledgement_that_never_comes()
    {
        // A server of its own: --split-delay sends the reply in two segments 0.7 s apart.
        using var server = new ScriptStandIn("ocius_server.py", "--port 0 --logged-in --no-ack-amount 4.44 --card-delay 0.1 --split-delay 0.7");
        var results = new System.Collections.Concurrent.ConcurrentQueue<string>();
        var ocius = new DriverOcius { IpAddress = "127.0.0.1", IpPort = server.Port, Timeout = 2, Logfile = "" };
        ocius.OnPaymentProcessed += (s, e) => results.Enqueue("processed " + e.TransactionValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        ocius.OnPaymentError += (s, e) => results.Enqueue("error " + e.Message);

        // The till runs under a culture with a decimal comma.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            await _till.Ui.RunAsync(() => ocius.RequestPayment("001", Reference(), 12.50m, 0m, false));
            Assert.Equal("processed 12.50", await results.TakeAsync());
            // The record sent to the server still has a decimal point.
            await server.SeenAsync("transaction <", ",12.50,");
        }
        finally
        {
            // Reset even on failure so later tests do not run under the decimal comma.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
        }

        // The server takes the record and never acknowledges it: the 2 s timeout ends the wait.
        var request = _till.Ui.RunAsync(() => ocius.RequestPayment("001", Reference(), 4.44m, 0m, false));
        // The request must end within 10 s rather than hang.
        Assert.Same(request, await Task.WhenAny(request, Task.Delay(10000)));
        Assert.StartsWith("error ", await results.TakeAsync());
    }

    [Fact]
    public async Task OciusPayware_login_sale_decline_token_and_report()
    {
        // A wrong password is answered with PAYMENTERROR before the real login.
        await _pos.SendAsync(Payware, "PAYMENTLOGIN", ("USERID", "U1"), ("PASSWORD", "wrong"), ("OPTIONS", ""));
        Assert.Equal("PAYMENTERROR", (await _pos.NextAsync(Payware)).Subject);
        await _pos.SendAsync(Payware, "PAYMENTLOGIN", ("USERID", "U1"), ("PASSWORD", "P1"), ("OPTIONS", ""));

        var sale = await PayAsync(Payware, 12.50m, "PAYMENTRECEIVED");
        Assert.Equal(12.50m, Value(sale));
        await PayAsync(Payware, 5.00m, "PAYMENTREFUSED");
        await _pos.SendAsync(Payware, "REQUESTTOKEN", ("MERCHANTACCOUNTNUMBER", "001"), ("MERCHANTREFERENCE", Reference()), ("CARDHOLDERNOTPRESENT", "false"), ("ACCOUNTID", ""));
        var token = await _pos.NextAsync(Payware);
        Assert.Equal("TOKENGENERATED", token.Subject);
        Assert.False(string.IsNullOrEmpty(token.GetParameterValueOrNull("GENERATEDTOKEN")));

        await _pos.SendAsync(Payware, "REQUESTCUSTOMCOMMANDONPAYMENTDEVICE", ("COMMAND", "REP,2"));
        // A command the configuration screen asks for while this one runs is not sent.
        await OpenFormAsync<frmOciusPaywareReports>();
        await _till.Ui.RunAsync(() => ((DriverOciusPayware)_till.Devices.GetDeviceById(Payware)).RequestCustomCommand("REP,3", true));
        Assert.Equal("CUSTOMCOMMANDONPAYMENTDEVICECALLBACK", (await _pos.NextAsync(Payware)).Subject);
        await Waiting.UntilAsync(() => _till.PaywareServer.Lines.Any(l => l.EndsWith("txn < REP,2")));
        Assert.DoesNotContain(_till.PaywareServer.Lines, l => l.EndsWith("txn < REP,3"));

        // The configuration screen (the tray's Configure) asks for reports through the same command.
        var driver = (DriverOciusPayware)_till.Devices.GetDeviceById(Payware);
        _ = _till.Ui.RunAsync(() => driver.ExtraConfigure());
        var configuration = await OpenFormAsync<frmOciusPaywareConfiguration>();
        // The Z button sends REP,1.
        _ = _till.Ui.RunAsync(() => Field<Button>(configuration, "btnReportsZ").PerformClick());
        Assert.Equal("CUSTOMCOMMANDONPAYMENTDEVICECALLBACK", (await _pos.NextAsync(Payware)).Subject);
        await Waiting.UntilAsync(() => _till.PaywareServer.Lines.Any(l => l.EndsWith("txn < REP,1")));
        await _till.Ui.RunAsync(() => configuration.Close());
    }

    [Fact]
    public async Task GlobalPaymentsUK_sale_prints_receipts_and_is_voided_by_reversal_a_decline_is_refused()
    {
        // "x7" is refused and "7" is accepted.
        await _pos.SendAsync(GlobalPayments, "PAYMENTLOGIN", ("USERID", "x7"), ("PASSWORD", ""), ("OPTIONS", ""));
        Assert.Equal("PAYMENTERROR", (await _pos.NextAsync(GlobalPayments)).Subject);
        await _pos.SendAsync(GlobalPayments, "PAYMENTLOGIN", ("USERID", "7"), ("PASSWORD", ""), ("OPTIONS", ""));
        // Drop receipts printed by earlier tests so the count below covers this sale only.
        while (_till.Printer.Printed.TryDequeue(out _))
        {
        }

        var reference = Reference();
        var sale = await PayAsync(GlobalPayments, 12.50m, "PAYMENTRECEIVED", reference: reference);
        Assert.Equal(("22160001", "VISA"), (sale.GetParameterValueOrNull("TERMINALID"), sale.GetParameterValueOrNull("SCHEMENAME")));
        var receipts = _till.Printer.Printed.ToArray();
        // The merchant copy prints first, then the customer copy.
        Assert.Equal(2, receipts.Length);
        Assert.Contains("MERCHANT COPY", receipts[0]);
        Assert.Contains("CUSTOMER COPY", receipts[1]);
        var saved = await SavedPaymentAsync(reference);
        var tranNo = (string)saved["TranNo"]!;
        Assert.Equal(("GlobalPaymentsUK", true), ((string?)saved["DeviceType"], (bool)saved["Approved"]!));
        await Waiting.UntilAsync(() => _till.GlobalPaymentsTerminal.Lines.Any(l => l.StartsWith("gpuk: < 07") && l.Contains("TICKET")));
        // Reprinting from the saved TranContents prints the customer copy again, making three.
        await _pos.SendAsync(GlobalPayments, "PRINTPAYMENTDATA", ("PAYMENTDATA", (string)saved["TranContents"]!));
        await Waiting.UntilAsync(() => _till.Printer.Printed.Count == 3 && _till.Printer.Printed.Last() == receipts[1]);

        // The first void of this TranNo succeeds. The second of the same one fails with "Failed to
        // Reverse".
        foreach (var (expected, error) in new[] { ("True", ""), ("False", "Failed to Reverse") })
        {
            await _pos.SendAsync(GlobalPayments, "PAYMENTVOID", ("ORDERID", reference), ("TRANNO", tranNo), ("AMOUNT", "12.50"), ("CARDHOLDERNOTPRESENT", "false"));
            var voided = await _pos.NextAsync(GlobalPayments);
            Assert.Equal(("PAYMENTVOIDPROCESSED", tranNo, expected, error), (voided.Subject, voided.GetParameterValueOrNull("TRANNO"), voided.GetParameterValueOrNull("SUCCESS"), voided.GetParameterValueOrNull("ERRORMSG")));
        }

        Assert.Equal("Decline", (await PayAsync(GlobalPayments, 5.00m, "PAYMENTREFUSED")).GetParameterValueOrNull("ErrorString"));
        // The progress message and the start of the result come in one read, the rest of the result in two more.
        Assert.Equal("VISA", (await PayAsync(GlobalPayments, 2.22m, "PAYMENTRECEIVED")).GetParameterValueOrNull("SCHEMENAME"));
        Assert.Equal("Decline", new GlobalPaymentsUKPaymentMetaData().GetDeclineMessage());
    }

    [Fact]
    public async Task GlobalPaymentsUK_signature_refused_reverses_the_payment_and_the_reports_screen_prints_the_report()
    {
        while (_till.Printer.Printed.TryDequeue(out _))
        {
        }
        await _pos.RequestPaymentAsync(GlobalPayments, 7.00m, Reference());
        var pinpad = await OpenFormAsync<frmGlobalPaymentsUKPinpad>();
        // Wait for the signature prompt, shown by btnNo becoming visible.
        await Waiting.UntilAsync(() => _till.Ui.RunAsync(() => Field<Button>(pinpad, "btnNo").Visible).Result);
        // After No, waiting for the reversal, neither a button nor the signature timer can send a second one.
        Assert.False(await _till.Ui.RunAsync(() =>
        {
            Field<Button>(pinpad, "btnNo").PerformClick();
            return Field<Button>(pinpad, "btnYes").Enabled || Field<Button>(pinpad, "btnNo").Enabled || Field<System.Windows.Forms.Timer>(pinpad, "_timerSignatureVerifications").Enabled;
        }));
        Assert.Equal("PAYMENTREFUSED", (await _pos.NextAsync(GlobalPayments)).Subject);
        // A refused signature prints a receipt marked SIGNATURE INVALID.
        Assert.Contains("SIGNATURE INVALID", _till.Printer.Printed.Last());

        var driver = (DriverGlobalPaymentsUKPinpad)_till.Devices.GetDeviceById(GlobalPayments);
        _ = _till.Ui.RunAsync(() => driver.ExtraConfigure());
        var reports = await OpenFormAsync<frmGlobalPaymensUKConfiguration>();
        await _till.Ui.RunAsync(() => Field<Button>(reports, "btnXBalance").PerformClick());
        await Waiting.UntilAsync(() => _till.Ui.RunAsync(() => Field<Label>(reports, "lblOutput").Text).Result.EndsWith(">> Success"));
        // button1 prints the session report.
        await _till.Ui.RunAsync(() => Field<Button>(reports, "button1").PerformClick());
        await Waiting.UntilAsync(() => _till.Printer.Printed.Any(r => r.Contains("SESSION REPORT")));
        await _till.Ui.RunAsync(() => reports.Close());
    }

    [Fact]
    public async Task Chase_sale_refund_decline_and_cancel_come_back_from_the_terminal()
    {
        Assert.Equal(1234.50m, Value(await PayAsync(Chase, 1234.50m, "PAYMENTRECEIVED")));
        await Waiting.UntilAsync(() => _till.ChaseTerminal.Lines.Any(l => l.Contains("request < 00|001123450|010")));
        await PayAsync(Chase, 2.00m, "PAYMENTRECEIVED", refund: true);
        Assert.Equal("05: DECLINED", (await PayAsync(Chase, 5.00m, "PAYMENTREFUSED")).GetParameterValueOrNull("ErrorString"));
        // 6.66 is the terminal's cancel amount.
        await PayAsync(Chase, 6.66m, "PAYMENTCANCELLED");
    }

    [Fact]
    public async Task Chase_reply_read_with_a_heartbeat_and_a_terminal_whose_heartbeat_stops()
    {
        // A terminal of its own with a heartbeat. 4.44 gets neither a reply nor a heartbeat.
        using var terminal = new ScriptStandIn("chase_terminal.py", "--port 0 --heartbeat 60 --heartbeat-first --silent-amount 4.44 --card-delay 0.1");
        var results = new System.Collections.Concurrent.ConcurrentQueue<string>();
        var chase = await _till.Ui.RunAsync(() =>
        {
            var driver = new DriverChasePinpad { IpAddress = "127.0.0.1", IpPort = terminal.Port };
            driver.OnPaymentProcessed += (s, e) => results.Enqueue("processed " + e.TransactionValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            driver.OnPaymentError += (s, e) => results.Enqueue("error " + e.Message);
            driver.DeviceInitialize();
            // The terminal's heartbeat is awaited 2 s here instead of 15 s.
            Field<System.Windows.Forms.Timer>(Field<ChasePinpadClientIP>(driver, "_pinpadClient"), "_timerHeartBeat").Interval = 2000;
            return driver;
        });
        Task Pay(decimal amount) => _till.Ui.RunAsync(() => chase.RequestPayment("", Reference(), amount, 0m, false, false, false, false, false, false, false, false, false, false, false, "", default));
        try
        {
            // The reply comes in one read with the heartbeat before it; once it is in, no heartbeat is awaited.
            await Pay(12.50m);
            Assert.Equal("processed 12.50", await results.TakeAsync());
            // Waits longer than the 2 s heartbeat interval to show that no late error follows a
            // completed payment.
            await Task.Delay(3000);
            Assert.Empty(results);

            // 4.44: the terminal neither answers nor sends its heartbeat.
            await Pay(4.44m);
            Assert.Equal("error No heartbeat from the terminal", await results.TakeAsync());
        }
        finally
        {
            await _till.Ui.RunAsync(() => chase.DeviceTerminate());
        }
    }

    [Fact]
    public async Task Capita_login_sale_refund_decline_and_cancel_through_the_legacy_integration_server()
    {
        // The gateway's site is 1001, so site 9999 is refused with SystemOpenOk in ERRORMSG.
        await _pos.SendAsync(Capita, "PAYMENTLOGIN", ("USERID", "9999"), ("PASSWORD", "M1"), ("OPTIONS", "U1¬F1"));
        Assert.Contains("SystemOpenOk", (await _pos.NextAsync(Capita)).GetParameterValueOrNull("ERRORMSG"));
        await _pos.SendAsync(Capita, "PAYMENTLOGIN", ("USERID", "1001"), ("PASSWORD", "M1"), ("OPTIONS", "U1¬F1"));

        var reference = Reference();
        Assert.Equal(12.50m, Value(await PayAsync(Capita, 12.50m, "PAYMENTRECEIVED", reference: reference)));
        Assert.Equal("Capita", (string?)(await SavedPaymentAsync(reference))["DeviceType"]);
        // A 2.00 refund comes back as a TRANSACTIONVALUE of -2.
        Assert.Equal(-2m, Value(await PayAsync(Capita, 2.00m, "PAYMENTRECEIVED", refund: true)));
        await PayAsync(Capita, 5.00m, "PAYMENTREFUSED");
        await PayAsync(Capita, 6.66m, "PAYMENTCANCELLED");
    }

    [Fact]
    public async Task An_unacknowledged_payment_result_is_sent_again_after_3_seconds_an_acknowledged_one_is_not()
    {
        // RETRYPAYMENTMSG true turns on the resend. The finally turns it off so other tests
        // sharing the fixture get no repeats.
        await _pos.SendAsync(-1, "CONNECT", ("PROGRAMNAME", "pos"), ("RETRYPAYMENTMSG", "true"));
        try
        {
            var first = await PayAsync(Chase, 1.00m, "PAYMENTRECEIVED");
            var again = await _pos.NextAsync(Chase);
            // The resend carries the same MsgId as the first result.
            Assert.Equal(("PAYMENTRECEIVED", first.MsgId), (again.Subject, again.MsgId));

            var acknowledged = await PayAsync(Chase, 1.00m, "PAYMENTRECEIVED");
            await _pos.SendAsync(-1, "PAYMENTMSGACK", ("ACKMSGID", acknowledged.MsgId.ToString()));
            // 3.5 s, past the 3 s resend interval.
            await Task.Delay(3500);
            Assert.DoesNotContain(_pos.Received, m => m.DeviceId == Chase);
        }
        finally
        {
            await _pos.SendAsync(-1, "CONNECT", ("PROGRAMNAME", "pos"), ("RETRYPAYMENTMSG", "false"));
        }
    }
}
