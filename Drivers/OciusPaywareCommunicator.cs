// Socket layer for the Ocius PAYware integration server (DriverOciusPayware and its forms).
//
// The wire format below uses the record layouts of DriverOcius.cs (L2 / O / T requests, the
// comma-separated result record) and the REP,n / OLS, commands of frmOciusPaywareConfiguration.
// stubs/ocius_payware_server.py speaks the same format.
//
// CONNECTIONS (both TCP, to the same IP address)
//   Status port (default 25001): one connection kept open while a form is up (StatusSocketConnect /
//     StatusSocketDisconnect). The server pushes status records; the client sends CONT records on it.
//     On connect the server sends the current state at once: Ready (46) when a user is logged in,
//     otherwise LoginRequired (45).
//   Transaction port (default 25000): a new connection per request. The client sends one request
//     record, the server answers with one or more reply records and closes the connection after the
//     final one. After the final reply the server pushes the next status (normally Ready, or
//     LoginRequired after a logout or a refused login) on the status port. A CONT record may also be
//     sent on a transaction-port connection of its own (used when no status connection is open);
//     the server then answers nothing.
//
// RECORDS
//   Text lines in UTF-8 (plain ASCII in practice) ending in CRLF. Fields are separated by commas.
//   Inside a field a backslash escapes the next character: "\," is a comma, "\\" a backslash, "\n"
//   a line feed, "\r" a carriage return. A byte 0x06 (ACK) or an empty line is ignored.
//
//   Client -> server, transaction port:
//     L2,<user>,<password>,<options>          login
//     O,0                                      logout
//     T record (DriverOcius layout; 1-based fields, 27 fields and a trailing comma):
//        1 "T", 2 empty, 3 "01" sale / "02" refund, 4 modifier as 4 hex digits (1000 = cardholder
//        not present, 0000 otherwise), 5-10 empty, 11 amount with a dot and two decimals ("12.50";
//        "0.00" for a registration), 12-22 empty, 23 merchant reference (at most 25 chars),
//        24 account id (a token to pay with; empty for a card), 25-26 empty, 27 registration:
//        "0" none, "2" register the card without payment (returns a token).
//        Example: T,,01,0000,,,,,,,12.50,,,,,,,,,,,,REF1,,,,0,
//     REP,<n>                                  report / receipt reprint, sent as given by TxnConnect
//     OLS,                                     submit stored offline transactions
//     anything else given to TxnConnect is sent as it is.
//   Client -> server, status port (or a transaction-port connection of its own):
//     CONT,<action>,<parameter>                answer to a prompt; <action> is the number of an
//                                              OciusContinueActionIDs member (OciusPaywareTypes.cs),
//                                              <parameter> the referral auth code or manager PIN.
//   Server -> client, status port:
//     S,<status code>,<description>,<screen text>,<parameters>
//        <status code> is a StatusCodes number (3 awaiting card, 14 authorising, 18 signature,
//        20 confirm auth code, 24 voice referral, 45 login required, 46 ready, 63 unexpected
//        login, ...). <parameters> holds prompt details (referral phone number, auth code).
//   Server -> client, transaction port: reply record, 1-based fields (missing trailing fields are
//   empty). Fields 1 and 3-19, 27, 28 follow the DriverOcius result record; 2 and 20-24 are added:
//        1 result (TxnResponseCodes: 0 completed, 2 referred, 5 declined, 6 authorised, 7 rejected,
//          8 communication failure, negative = error), 2 terminate loop ("0" = more replies follow,
//          otherwise final), 3 amount, 4 cashback, 5 gratuity, 6 masked PAN, 7 expiry MMYY,
//        8 issue no, 9 start date, 10 date/time yyyyMMddHHmmss, 11 merchant no, 12 terminal id,
//        13 scheme name, 14 floor limit, 15 transaction id, 16 auth code, 17 empty, 18 CVM,
//        19 capture method, 20 message text, 21 AVS house number result, 22 AVS post code result,
//        23 CSC result (21-23: 0 unknown, 1 not checked, 2 matched, 4 not matched), 24 report
//        text (REP) or number of transactions submitted (OLS), 25-26 empty, 27 registration result
//        ("1" token registered, "0" not), 28 token id.
//
// TRANSACTION MESSAGES RAISED (OnTxnMessageRecieved, StatusCode from the reply and the request):
//   result -84 -> PedUserAlreadyLoggedIn (604), -85 -> PedUserNotLoggedIn (605), -21 ->
//   EFTNotConfigured (607), -135 -> TimeoutWaitingForCard (608), -99 -> TransactionCancelled (49),
//   -81 -> RePrintFailed (617); otherwise by request:
//   login   0 -> LoginSuccess (600), anything else -> PedUserNotLoggedIn (605)
//   logout  0 -> LogoutSuccess (601), anything else -> GeneralError (-1)
//   T       a reply with terminate loop "0" -> ConfirmAuthCode (20) (AVS/CSC results to show while the
//           auth code prompt is answered); final 0 or 6 -> SuccesfullPayment (602) (for a
//           registration only when a token came back), anything else -> UnsuccesfullPayment (603)
//   OLS     0 with field 24 "0" -> NoOfflineTxns (620), 0 -> OfflineUploadSuccess (618),
//           anything else -> OfflineUploadFailed (619)
//   REP and any other command: 0 -> ReprintSuccess (616), anything else -> RePrintFailed (617)
//   ScreenMessage = field 20, StatusDescription = field 20 or a description of the code,
//   Parameters = field 24, TRecord = the parsed record.
//
// THREADS: requests return at once; connections are read on background threads and every event
// is raised on one event thread of the communicator, in arrival order (the forms Invoke onto the
// UI thread). StatusSocketConnect connects on the caller's thread and throws when it cannot.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Torrador.DeviceManager.Drivers
{
    public class OciusPaywareCommunicator
    {
        private const int ConnectTimeoutMilliseconds = 5000;
        private const int ModifierCardholderNotPresent = 0x1000;
        private const string RegisterNone = "0";
        private const string RegisterWithoutPayment = "2";
        private const string NewLine = "\r\n";

        private enum RequestKind { Login, Logout, Transaction, Report, OfflineSubmit, Other }

        private readonly IPEndPoint _txnHost;
        private readonly IPEndPoint _statusHost;
        private readonly string _logFile;

        private readonly object _sync = new object();
        private readonly object _statusSendSync = new object();
        private readonly object _logSync = new object();
        private readonly BlockingCollection<Action> _eventQueue = new BlockingCollection<Action>();
        private Thread _eventThread;

        private Socket _statusSocket;
        private Socket _txnSocket;
        private bool _txnBusy;
        private int _txnGeneration;

        public event OciusPaywareStatusMessageRecievedHandler OnStatusMessageRecieved;
        public event OciusPaywareTxnMessageRecievedHandler OnTxnMessageRecieved;
        public event OciusPaywareStatusSocketErrorHandler OnStatusSocketError;
        public event OciusPaywareTxnSocketErrorHandler OnTxnSocketError;

        /// <summary>
        /// Nothing is connected here. logFile may be empty (no log).
        /// </summary>
        public OciusPaywareCommunicator(IPEndPoint txnHost, IPEndPoint statusHost, string logFile)
        {
            _txnHost = txnHost;
            _statusHost = statusHost;
            _logFile = logFile ?? string.Empty;
        }

        #region Status connection

        /// <summary>
        /// Opens the status connection and starts reading it. Does nothing when it is already open.
        /// Throws (SocketException, TimeoutException) when the server cannot be reached.
        /// </summary>
        public void StatusSocketConnect()
        {
            lock (_sync)
            {
                if (_statusSocket != null) return;
            }

            Socket socket = Connect(_statusHost);
            lock (_sync)
            {
                if (_statusSocket != null)
                {
                    CloseSocket(socket);
                    return;
                }
                _statusSocket = socket;
            }
            Log("Status connected to " + _statusHost);

            Thread reader = new Thread(() => StatusReadLoop(socket));
            reader.IsBackground = true;
            reader.Name = "OciusPayware status";
            reader.Start();
        }

        /// <summary>
        /// Closes the status connection without raising any event. Does not wait for the reader.
        /// </summary>
        public void StatusSocketDisconnect()
        {
            Socket socket;
            lock (_sync)
            {
                socket = _statusSocket;
                _statusSocket = null;
            }
            if (socket != null)
            {
                Log("Status disconnected");
                CloseSocket(socket);
            }
        }

        public bool IsStatusSocketConencted()
        {
            lock (_sync)
            {
                return _statusSocket != null;
            }
        }

        private void StatusReadLoop(Socket socket)
        {
            string error;
            try
            {
                LineReader reader = new LineReader(socket);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0) continue;
                    Log("Status < " + line);
                    OciusPaywareStatusMessageArgs args = ParseStatusRecord(line);
                    if (args == null)
                    {
                        Log("Status record ignored (not an S record)");
                        continue;
                    }
                    if (!IsCurrentStatusSocket(socket)) return;
                    RaiseStatusMessage(args);
                }
                error = "The status connection was closed by the server.";
            }
            catch (Exception ex)
            {
                error = "Status connection error: " + ex.Message;
            }

            bool ours;
            lock (_sync)
            {
                ours = _statusSocket == socket;
                if (ours) _statusSocket = null;
            }
            CloseSocket(socket);
            if (ours)
            {
                Log(error);
                RaiseStatusSocketError(error);
            }
        }

        private bool IsCurrentStatusSocket(Socket socket)
        {
            lock (_sync)
            {
                return _statusSocket == socket;
            }
        }

        private OciusPaywareStatusMessageArgs ParseStatusRecord(string line)
        {
            List<string> fields = SplitRecord(line);
            if (fields.Count < 2 || fields[0].Trim() != "S") return null;

            int code;
            if (!int.TryParse(fields[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code)) return null;

            StatusCodes status = (StatusCodes)code;
            string description = Field(fields, 3);
            return new OciusPaywareStatusMessageArgs
            {
                StatusCode = status,
                StatusDescription = description.Length > 0 ? description : DescribeStatus(status),
                ScreenMessage = Field(fields, 4),
                Parameters = Field(fields, 5),
                TRecord = null
            };
        }

        #endregion

        #region Transaction connection

        public bool IsTxnSocketConencted()
        {
            lock (_sync)
            {
                return _txnBusy;
            }
        }

        /// <summary>Sends an L2 login record. The answer comes as LoginSuccess, PedUserAlreadyLoggedIn or another code.</summary>
        public void Login(string user, string pw, string options)
        {
            StartTxn(RequestKind.Login, BuildRecord("L2", user, pw, options), false);
        }

        /// <summary>Sends an O logout record. The answer comes as LogoutSuccess or another code.</summary>
        public void Logout()
        {
            string record = BuildRecord("O", "0");
            StartTxn(RequestKind.Logout, record, false);
        }

        /// <summary>
        /// Sends a T record: a sale, a refund (refund), cardholder not present (cnp), or a card
        /// registration without payment that returns a token (registerOnly). accountId pays with a
        /// token; empty for a card.
        /// </summary>
        public void SendTxnRecord(decimal amount, string reference, string accountId, bool refund, bool cnp, bool registerOnly)
        {
            string[] fields = new string[27];
            for (int i = 0; i < fields.Length; i++) fields[i] = string.Empty;

            fields[0] = "T";
            fields[2] = refund && !registerOnly ? "02" : "01";
            fields[3] = (cnp ? ModifierCardholderNotPresent : 0).ToString("X4", CultureInfo.InvariantCulture);
            fields[10] = (registerOnly ? 0m : amount).ToString("0.00", CultureInfo.InvariantCulture);
            fields[22] = OneLine(reference);
            fields[23] = OneLine(accountId);
            fields[26] = registerOnly ? RegisterWithoutPayment : RegisterNone;

            // The trailing comma (an empty 28th field) matches the DriverOcius T record.
            string record = BuildRecord(fields).Replace(NewLine, "," + NewLine);
            StartTxn(RequestKind.Transaction, record, registerOnly);
        }

        /// <summary>
        /// Sends a command as it is (for example "REP,1\r\n" or "OLS,\r\n") on a new transaction
        /// connection; CRLF is added when missing. The reply is raised as a transaction message.
        /// </summary>
        public void TxnConnect(string rawCommand)
        {
            if (string.IsNullOrEmpty(rawCommand) || rawCommand.Trim().Length == 0)
            {
                Log("TxnConnect: empty command");
                RaiseTxnSocketError("Command is empty");
                return;
            }

            string record = rawCommand.EndsWith("\n", StringComparison.Ordinal) ? rawCommand : rawCommand + NewLine;
            List<string> fields = SplitRecord(record.TrimEnd('\r', '\n'));
            string type = fields[0].Trim().ToUpperInvariant();

            RequestKind kind;
            bool registerOnly = false;
            switch (type)
            {
                case "L2":
                    kind = RequestKind.Login;
                    break;
                case "O":
                    kind = RequestKind.Logout;
                    break;
                case "T":
                    kind = RequestKind.Transaction;
                    registerOnly = Field(fields, 27).Trim() == RegisterWithoutPayment;
                    break;
                case "REP":
                    kind = RequestKind.Report;
                    break;
                case "OLS":
                    kind = RequestKind.OfflineSubmit;
                    break;
                default:
                    kind = RequestKind.Other;
                    break;
            }
            StartTxn(kind, record, registerOnly);
        }

        /// <summary>
        /// Answers a prompt with a CONT record: on the status connection when it is open, otherwise
        /// on a transaction-port connection of its own.
        /// </summary>
        public void ContinueTxn(OciusContinueActionIDs action, string param)
        {
            string actionNumber = ((int)action).ToString(CultureInfo.InvariantCulture);
            string record = BuildRecord("CONT", actionNumber, OneLine(param));

            Socket status;
            lock (_sync)
            {
                status = _statusSocket;
            }
            if (status != null)
            {
                try
                {
                    lock (_statusSendSync)
                    {
                        SendAll(status, record);
                    }
                    Log("Status > " + record.TrimEnd());
                    return;
                }
                catch (Exception ex)
                {
                    // The status reader sees the broken connection too and reports it.
                    Log("Status send failed (" + ex.Message + "), sending on the transaction port");
                }
            }

            Thread sender = new Thread(() =>
            {
                Socket socket = null;
                try
                {
                    socket = Connect(_txnHost);
                    SendAll(socket, record);
                    Log("Txn > " + record.TrimEnd());
                    socket.Shutdown(SocketShutdown.Send);
                    // The server answers nothing; wait briefly for its close.
                    socket.ReceiveTimeout = 2000;
                    byte[] buffer = new byte[256];
                    while (socket.Receive(buffer) > 0) { }
                }
                catch (Exception ex)
                {
                    if (socket == null)
                    {
                        Log("Continue could not be sent: " + ex.Message);
                        RaiseTxnSocketError("Continue could not be sent: " + ex.Message);
                    }
                }
                finally
                {
                    if (socket != null) CloseSocket(socket);
                }
            });
            sender.IsBackground = true;
            sender.Name = "OciusPayware continue";
            sender.Start();
        }

        /// <summary>
        /// Closes both connections without raising events; a request in progress is abandoned.
        /// </summary>
        public void CloseCtrl()
        {
            Socket status;
            Socket txn;
            lock (_sync)
            {
                status = _statusSocket;
                _statusSocket = null;
                txn = _txnSocket;
                _txnSocket = null;
                _txnBusy = false;
                _txnGeneration++;
            }
            if (status != null) CloseSocket(status);
            if (txn != null) CloseSocket(txn);
            Log("Closed");
        }

        private void StartTxn(RequestKind kind, string record, bool registerOnly)
        {
            int generation;
            lock (_sync)
            {
                if (_txnBusy)
                {
                    generation = -1;
                }
                else
                {
                    _txnBusy = true;
                    generation = ++_txnGeneration;
                }
            }
            if (generation < 0)
            {
                Log("Request refused, another is in progress: " + record.TrimEnd());
                RaiseTxnSocketError("A transaction request is already in progress.");
                return;
            }

            Thread worker = new Thread(() => RunTxn(generation, kind, record, registerOnly));
            worker.IsBackground = true;
            worker.Name = "OciusPayware txn";
            worker.Start();
        }

        private void RunTxn(int generation, RequestKind kind, string record, bool registerOnly)
        {
            Socket socket = null;
            bool gotFinal = false;
            string error = null;
            try
            {
                socket = Connect(_txnHost);
                lock (_sync)
                {
                    if (_txnGeneration != generation)
                    {
                        // CloseCtrl ran while connecting.
                        CloseSocket(socket);
                        return;
                    }
                    _txnSocket = socket;
                }

                Log("Txn > " + record.TrimEnd());
                SendAll(socket, record);

                LineReader reader = new LineReader(socket);
                string line;
                while (!gotFinal && (line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;

                    List<string> fields = SplitRecord(line);
                    Log("Txn < " + line);
                    TRecordResponse tRecord = ParseReplyRecord(fields);
                    bool final = tRecord.TerminateLoop != "0";
                    OciusPaywareStatusMessageArgs args = BuildTxnMessage(kind, registerOnly, final, tRecord, fields);
                    if (final)
                    {
                        gotFinal = true;
                        // The channel is freed before the event, so a handler sees it free; the
                        // socket is closed after the event is queued.
                        if (!ReleaseTxn(null, generation)) return;
                    }
                    else if (!IsCurrentTxn(generation))
                    {
                        return;
                    }
                    RaiseTxnMessage(args);
                    Log("Txn message " + (int)args.StatusCode + " " + args.StatusCode);
                }
                if (!gotFinal) error = "The transaction connection was closed before a result was received.";
            }
            catch (Exception ex)
            {
                if (!gotFinal) error = "Transaction connection error: " + ex.Message;
            }
            finally
            {
                bool owned = ReleaseTxn(socket, generation);
                if (error != null && owned)
                {
                    Log(error);
                    RaiseTxnSocketError(error);
                }
            }
        }

        private bool IsCurrentTxn(int generation)
        {
            lock (_sync)
            {
                return _txnBusy && _txnGeneration == generation;
            }
        }

        /// <summary>
        /// Frees the transaction channel if this request still owns it; returns whether it did.
        /// </summary>
        private bool ReleaseTxn(Socket socket, int generation)
        {
            bool owned = false;
            lock (_sync)
            {
                if (_txnBusy && _txnGeneration == generation)
                {
                    _txnBusy = false;
                    _txnSocket = null;
                    owned = true;
                }
            }
            if (socket != null) CloseSocket(socket);
            return owned;
        }

        private static TRecordResponse ParseReplyRecord(List<string> fields)
        {
            int result;
            if (!int.TryParse(Field(fields, 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                result = (int)TxnResponseCodes.UnspecifiedError;
            }
            string terminateLoop = Field(fields, 2).Trim();

            return new TRecordResponse
            {
                Result = (TxnResponseCodes)result,
                TerminateLoop = terminateLoop.Length == 0 ? "1" : terminateLoop,
                PAN = Field(fields, 6),
                ExpiryDate = Field(fields, 7),
                TerminalID = Field(fields, 12),
                SchemeName = Field(fields, 13),
                TransactionID = Field(fields, 15),
                AuthCode = Field(fields, 16),
                CustomerVerificationMethod = Field(fields, 18),
                CaptureMethod = Field(fields, 19),
                AVSHouseNumberResult = Field(fields, 21),
                AVSPostCodeResult = Field(fields, 22),
                CSCResult = Field(fields, 23),
                TokenID = Field(fields, 28)
            };
        }

        private static OciusPaywareStatusMessageArgs BuildTxnMessage(RequestKind kind, bool registerOnly, bool final,
                                                                     TRecordResponse tRecord, List<string> fields)
        {
            StatusCodes code = !final && kind == RequestKind.Transaction
                ? StatusCodes.ConfirmAuthCode
                : MapResult(kind, registerOnly, tRecord, Field(fields, 24));
            string message = Field(fields, 20);
            return new OciusPaywareStatusMessageArgs
            {
                StatusCode = code,
                StatusDescription = message.Length > 0 ? message : DescribeStatus(code),
                ScreenMessage = message,
                Parameters = Field(fields, 24),
                TRecord = tRecord
            };
        }

        private static StatusCodes MapResult(RequestKind kind, bool registerOnly, TRecordResponse tRecord, string extra)
        {
            int result = (int)tRecord.Result;
            switch (tRecord.Result)
            {
                case TxnResponseCodes.PedUserAlreadyLoggedIn: return StatusCodes.PedUserAlreadyLoggedIn;
                case TxnResponseCodes.PedUserNotLoggedIn: return StatusCodes.PedUserNotLoggedIn;
                case TxnResponseCodes.EFTNotConfigured: return StatusCodes.EFTNotConfigured;
                case TxnResponseCodes.TimeoutWaitingForCard: return StatusCodes.TimeoutWaitingForCard;
                case TxnResponseCodes.CancelledTxn: return StatusCodes.TransactionCancelled;
                case TxnResponseCodes.ReprintReportFailed: return StatusCodes.RePrintFailed;
            }

            switch (kind)
            {
                case RequestKind.Login:
                    return result == 0 ? StatusCodes.LoginSuccess : StatusCodes.PedUserNotLoggedIn;
                case RequestKind.Logout:
                    return result == 0 ? StatusCodes.LogoutSuccess : StatusCodes.GeneralError;
                case RequestKind.Transaction:
                    bool approved = tRecord.Result == TxnResponseCodes.Completed || tRecord.Result == TxnResponseCodes.Authorised;
                    if (registerOnly) approved = approved && tRecord.TokenID.Trim().Length > 0;
                    return approved ? StatusCodes.SuccesfullPayment : StatusCodes.UnsuccesfullPayment;
                case RequestKind.OfflineSubmit:
                    if (result != 0) return StatusCodes.OfflineUploadFailed;
                    return extra.Trim() == "0" ? StatusCodes.NoOfflineTxns : StatusCodes.OfflineUploadSuccess;
                default:
                    return result == 0 ? StatusCodes.ReprintSuccess : StatusCodes.RePrintFailed;
            }
        }

        #endregion

        #region Records

        private static string BuildRecord(params string[] fields)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(Escape(fields[i]));
            }
            sb.Append(NewLine);
            return sb.ToString();
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case ',': sb.Append("\\,"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private static List<string> SplitRecord(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder current = new StringBuilder();
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\\' && i + 1 < line.Length)
                {
                    char next = line[++i];
                    current.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else if (c == ',')
                {
                    fields.Add(current.ToString());
                    current.Length = 0;
                }
                else
                {
                    current.Append(c);
                }
            }
            fields.Add(current.ToString());
            return fields;
        }

        /// <summary>1-based field, empty when absent.</summary>
        private static string Field(List<string> fields, int number)
        {
            return number >= 1 && number <= fields.Count ? fields[number - 1] : string.Empty;
        }

        private static string OneLine(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        private static string DescribeStatus(StatusCodes code)
        {
            string name = code.ToString();
            int number;
            if (int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) return "Status " + name;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(name[i - 1])) sb.Append(' ');
                sb.Append(i == 0 ? c : char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        #endregion

        #region Sockets

        private static Socket Connect(IPEndPoint endPoint)
        {
            Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IAsyncResult pending = socket.BeginConnect(endPoint, null, null);
                if (!pending.AsyncWaitHandle.WaitOne(ConnectTimeoutMilliseconds))
                {
                    throw new TimeoutException("Timed out connecting to " + endPoint + ".");
                }
                socket.EndConnect(pending);
                socket.NoDelay = true;
                return socket;
            }
            catch
            {
                CloseSocket(socket);
                throw;
            }
        }

        private static void SendAll(Socket socket, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            int sent = 0;
            while (sent < bytes.Length)
            {
                sent += socket.Send(bytes, sent, bytes.Length - sent, SocketFlags.None);
            }
        }

        private static void CloseSocket(Socket socket)
        {
            try { socket.Shutdown(SocketShutdown.Both); } catch { }
            try { socket.Close(); } catch { }
        }

        /// <summary>
        /// Reads LF-terminated lines; CR, NUL and ACK (0x06) bytes are dropped. Returns null at the
        /// end of the stream.
        /// </summary>
        private sealed class LineReader
        {
            private readonly Socket _socket;
            private readonly byte[] _buffer = new byte[4096];
            private int _position;
            private int _length;

            public LineReader(Socket socket)
            {
                _socket = socket;
            }

            public string ReadLine()
            {
                List<byte> line = new List<byte>();
                while (true)
                {
                    if (_position >= _length)
                    {
                        _length = _socket.Receive(_buffer);
                        _position = 0;
                        if (_length <= 0)
                        {
                            _length = 0;
                            return line.Count > 0 ? Encoding.UTF8.GetString(line.ToArray()) : null;
                        }
                    }
                    byte b = _buffer[_position++];
                    if (b == (byte)'\n') return Encoding.UTF8.GetString(line.ToArray());
                    if (b == (byte)'\r' || b == 0x06 || b == 0) continue;
                    line.Add(b);
                }
            }
        }

        #endregion

        #region Events and log

        private void RaiseStatusMessage(OciusPaywareStatusMessageArgs args)
        {
            Dispatch(() =>
            {
                OciusPaywareStatusMessageRecievedHandler handler = OnStatusMessageRecieved;
                if (handler != null) handler(this, args);
            });
        }

        private void RaiseTxnMessage(OciusPaywareStatusMessageArgs args)
        {
            Dispatch(() =>
            {
                OciusPaywareTxnMessageRecievedHandler handler = OnTxnMessageRecieved;
                if (handler != null) handler(this, args);
            });
        }

        private void RaiseStatusSocketError(string message)
        {
            OciusPaywareStatusSocketErrorEventArgs args = new OciusPaywareStatusSocketErrorEventArgs(message);
            Dispatch(() =>
            {
                OciusPaywareStatusSocketErrorHandler handler = OnStatusSocketError;
                if (handler != null) handler(this, args);
            });
        }

        private void RaiseTxnSocketError(string message)
        {
            OciusPaywareTxnSocketErrorEventArgs args = new OciusPaywareTxnSocketErrorEventArgs(message);
            Dispatch(() =>
            {
                OciusPaywareTxnSocketErrorHandler handler = OnTxnSocketError;
                if (handler != null) handler(this, args);
            });
        }

        /// <summary>
        /// Queues an event for the communicator's event thread, so events arrive one at a time and
        /// in order, and a slow handler never holds up a socket.
        /// </summary>
        private void Dispatch(Action raise)
        {
            lock (_sync)
            {
                if (_eventThread == null)
                {
                    _eventThread = new Thread(EventLoop);
                    _eventThread.IsBackground = true;
                    _eventThread.Name = "OciusPayware events";
                    _eventThread.Start();
                }
            }
            _eventQueue.Add(raise);
        }

        private void EventLoop()
        {
            foreach (Action raise in _eventQueue.GetConsumingEnumerable())
            {
                try
                {
                    raise();
                }
                catch (Exception ex)
                {
                    Log("Event handler failed: " + ex.Message);
                }
            }
        }

        private void Log(string message)
        {
            if (_logFile.Length == 0) return;
            try
            {
                lock (_logSync)
                {
                    File.AppendAllText(_logFile,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " OciusPayware " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
