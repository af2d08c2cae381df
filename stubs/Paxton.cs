// Stand-in for the Paxton Net2 OEM client library (namespace Paxton.Net2.OemClientLibrary), which
// cannot be had here, and for the Net2 server it talks to. It declares only what
// Legacy/Integrations/PaxtonClient.cs uses. The server's part is played by
// stubs/paxton_server.py (python3 stubs/paxton_server.py --port 8025 --operator 1:Admin:secret
// --door 1:1001); OemClient connects to it over TCP at the host and port it is given.
//
// How it works: new OemClient(host, port) opens one TCP connection. Failure to connect does not
// throw: LastErrorMessage is set instead (it is null after a successful call, and holds the reason
// after a failed one). A background thread reads every line the server sends: EVENT lines raise
// Net2AccessEvent, in order, on a thread of their own (so a handler that waits on a request does
// not hold up its answer); all other lines are answers to the request in progress. Requests
// are sent one at a time (a lock), and each waits up to 10 seconds for its answer; a request left
// unanswered that long closes the connection.
//
// Line protocol (UTF-8, one line per message, "\n" ends a line; fields are separated by single
// spaces; every text field is percent-encoded (RFC 3986, as Uri.EscapeDataString / Python's
// urllib.parse.quote(s, safe='')) so it has no spaces, colons or '='):
//   client -> server                   server -> client
//   OPERATORS                          OK <id>:<name> <id>:<name> ...     (every operator; no login needed)
//   AUTH <id> <password>               OK <name>                          (password checked; logs the connection in)
//   DOORS                              OK <address>:<name> <address>:<name> ...
//   MONITOR <address>                  OK                                 (address must be a known door)
//   OPEN <address> <time>              OK                                 (address must be a known door)
//   any of the above, on failure       ERR <message>                      (DOORS, MONITOR, OPEN need AUTH first)
//   (unsolicited, at any time)         EVENT <Member>=<value> <Member>=<value> ...
// An EVENT line carries IEventView members by name; members left out take their default value
// (0, false, "", DateTime.MinValue). EventDateTime is ISO 8601 (yyyy-MM-ddTHH:mm:ss). Booleans are
// "true"/"false". The server sends EVENT lines only to connections that asked to MONITOR the
// event's address.
//
// Methods that fail return null (GetListOfOperators, AuthenticateUser, ViewDoors) or false
// (MonitorAcu, OpenDoor) and set LastErrorMessage. After Dispose, or once the server has closed the
// connection, every call fails.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Paxton.Net2.OemClientLibrary
{
    /// <summary>One event reported by the Net2 server.</summary>
    public interface IEventView
    {
        int AcuStatus { get; }
        /// <summary>ACU address of the door the event happened at.</summary>
        int Address { get; }
        int CardNumber { get; }
        string Details { get; }
        string DeviceName { get; }
        /// <summary>yyyy-MM-dd</summary>
        string EventDate { get; }
        DateTime EventDateTime { get; }
        string EventDescription { get; }
        int EventId { get; }
        string EventSubDescription { get; }
        int EventSubType { get; }
        string EventSubTypeEnumerated { get; }
        /// <summary>HH:mm:ss</summary>
        string EventTime { get; }
        /// <summary>23 is access denied because the card is invalid.</summary>
        short EventType { get; }
        string EventTypeDescription { get; }
        string EventTypeEnumerated { get; }
        int InputId { get; }
        int IoBoardId { get; }
        int LinkedEvent { get; }
        bool OnLineInd { get; }
        int OutputId { get; }
        int SubAddress { get; }
        int UserId { get; }
        string Username { get; }
    }

    /// <summary>The operators known to the server, as returned by OemClient.GetListOfOperators.</summary>
    public class OperatorsView
    {
        private readonly Dictionary<int, string> _users;

        internal OperatorsView(Dictionary<int, string> users)
        {
            _users = users;
        }

        /// <summary>Operator id to operator name.</summary>
        public Dictionary<int, string> UsersDictionary()
        {
            return new Dictionary<int, string>(_users);
        }
    }

    /// <summary>The doors known to the server, as returned by OemClient.ViewDoors.</summary>
    public class DoorsView
    {
        private readonly List<DoorView> _doors;

        internal DoorsView(List<DoorView> doors)
        {
            _doors = doors;
        }

        public List<DoorView> DoorsList()
        {
            return new List<DoorView>(_doors);
        }
    }

    /// <summary>One door: its name in Net2 and the address of its ACU.</summary>
    public class DoorView
    {
        internal DoorView(string name, int address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; private set; }
        public int Address { get; private set; }
    }

    public class OemClient : IDisposable
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(10);

        private readonly object _requestLock = new object();
        private readonly BlockingCollection<string> _answers = new BlockingCollection<string>();
        private readonly BlockingCollection<IEventView> _events = new BlockingCollection<IEventView>();
        private TcpClient _tcp;
        private StreamWriter _writer;
        private volatile bool _closed;

        /// <summary>Raised on the client's event thread for each EVENT line from the server.</summary>
        public event EventHandler<IEventView> Net2AccessEvent;

        /// <summary>Null after a successful call; the reason after a failed one.</summary>
        public string LastErrorMessage { get; private set; }

        public OemClient(string host, int port)
        {
            try
            {
                var tcp = new TcpClient();
                var connecting = tcp.ConnectAsync(host, port);
                if (!connecting.Wait(ConnectTimeout))
                {
                    tcp.Close();
                    throw new TimeoutException("timed out");
                }

                _tcp = tcp;
                var stream = tcp.GetStream();
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                new Thread(() => Receive(reader)) { IsBackground = true, Name = "Net2 OEM client stand-in" }.Start();
                new Thread(() => { foreach (var view in _events.GetConsumingEnumerable()) RaiseEvent(view); }) { IsBackground = true, Name = "Net2 OEM client stand-in events" }.Start();
                LastErrorMessage = null;
            }
            catch (Exception ex)
            {
                var inner = ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex;
                _closed = true;
                LastErrorMessage = string.Format("Cannot connect to the Net2 server at {0}:{1}: {2}", host, port, inner.Message);
            }
        }

        /// <summary>Every operator, or null on failure.</summary>
        public OperatorsView GetListOfOperators()
        {
            var fields = Request("OPERATORS");
            if (fields == null)
            {
                return null;
            }

            var users = new Dictionary<int, string>();
            foreach (var field in fields)
            {
                var pair = SplitPair(field, ':');
                int id;
                if (pair == null || !int.TryParse(pair[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    return Fail<OperatorsView>("Malformed operator in answer: " + field);
                }

                users[id] = Uri.UnescapeDataString(pair[1]);
            }

            return new OperatorsView(users);
        }

        /// <summary>The operator's name when the password is right, otherwise null.</summary>
        public string AuthenticateUser(int userId, string password)
        {
            var fields = Request("AUTH " + userId.ToString(CultureInfo.InvariantCulture) + " " + Uri.EscapeDataString(password ?? ""));
            if (fields == null)
            {
                return null;
            }

            return fields.Length > 0 ? Uri.UnescapeDataString(fields[0]) : "";
        }

        /// <summary>Every door, or null on failure.</summary>
        public DoorsView ViewDoors()
        {
            var fields = Request("DOORS");
            if (fields == null)
            {
                return null;
            }

            var doors = new List<DoorView>();
            foreach (var field in fields)
            {
                var pair = SplitPair(field, ':');
                int address;
                if (pair == null || !int.TryParse(pair[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out address))
                {
                    return Fail<DoorsView>("Malformed door in answer: " + field);
                }

                doors.Add(new DoorView(Uri.UnescapeDataString(pair[1]), address));
            }

            return new DoorsView(doors);
        }

        /// <summary>Asks the server to send this connection the events of the ACU at this address.</summary>
        public bool MonitorAcu(int address)
        {
            return Request("MONITOR " + address.ToString(CultureInfo.InvariantCulture)) != null;
        }

        /// <summary>Opens the door at this ACU address; time is passed to the server unchanged.</summary>
        public bool OpenDoor(int address, int time)
        {
            return Request("OPEN " + address.ToString(CultureInfo.InvariantCulture) + " " + time.ToString(CultureInfo.InvariantCulture)) != null;
        }

        public void Dispose()
        {
            _closed = true;
            var tcp = Interlocked.Exchange(ref _tcp, null);
            if (tcp != null)
            {
                tcp.Close();
            }
        }

        /// <summary>Sends one request; the fields after "OK", or null (LastErrorMessage set) on failure.</summary>
        private string[] Request(string line)
        {
            lock (_requestLock)
            {
                if (_closed)
                {
                    return Fail<string[]>("Not connected to the Net2 server");
                }

                string answer;
                try
                {
                    _writer.WriteLine(line);
                }
                catch (Exception ex)
                {
                    return Fail<string[]>("Lost the connection to the Net2 server: " + ex.Message);
                }

                if (!_answers.TryTake(out answer, AnswerTimeout))
                {
                    if (_answers.IsAddingCompleted)
                    {
                        return Fail<string[]>("Lost the connection to the Net2 server");
                    }

                    // A late answer could be taken for the answer to the next request, so the
                    // connection is given up.
                    Dispose();
                    return Fail<string[]>("No answer from the Net2 server to " + line.Split(' ')[0] + "; connection closed");
                }

                var parts = answer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0 && parts[0] == "OK")
                {
                    LastErrorMessage = null;
                    var fields = new string[parts.Length - 1];
                    Array.Copy(parts, 1, fields, 0, fields.Length);
                    return fields;
                }

                if (parts.Length > 0 && parts[0] == "ERR")
                {
                    return Fail<string[]>(parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "Refused by the Net2 server");
                }

                return Fail<string[]>("Unexpected answer from the Net2 server: " + answer);
            }
        }

        private T Fail<T>(string message) where T : class
        {
            LastErrorMessage = message;
            return null;
        }

        private void Receive(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("EVENT", StringComparison.Ordinal) && (line.Length == 5 || line[5] == ' '))
                    {
                        _events.Add(EventView.Parse(line.Substring(5)));
                    }
                    else
                    {
                        _answers.Add(line);
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed (Dispose) or broken; either way there is nothing more to read.
            }
            finally
            {
                _closed = true;
                // Wakes a request that is waiting for an answer: it sees the end of the answers.
                _answers.CompleteAdding();
                _events.CompleteAdding();
            }
        }

        private void RaiseEvent(IEventView view)
        {
            var handler = Net2AccessEvent;
            if (handler == null)
            {
                return;
            }

            try
            {
                handler(this, view);
            }
            catch (Exception ex)
            {
                // A failing handler must not stop the event thread, or no further events would
                // be raised.
                System.Diagnostics.Trace.WriteLine("Net2AccessEvent handler failed: " + ex);
            }
        }

        private static string[] SplitPair(string field, char separator)
        {
            var at = field.IndexOf(separator);
            return at < 0 ? null : new[] { field.Substring(0, at), field.Substring(at + 1) };
        }

        private sealed class EventView : IEventView
        {
            public int AcuStatus { get; private set; }
            public int Address { get; private set; }
            public int CardNumber { get; private set; }
            public string Details { get; private set; } = "";
            public string DeviceName { get; private set; } = "";
            public string EventDate { get; private set; } = "";
            public DateTime EventDateTime { get; private set; }
            public string EventDescription { get; private set; } = "";
            public int EventId { get; private set; }
            public string EventSubDescription { get; private set; } = "";
            public int EventSubType { get; private set; }
            public string EventSubTypeEnumerated { get; private set; } = "";
            public string EventTime { get; private set; } = "";
            public short EventType { get; private set; }
            public string EventTypeDescription { get; private set; } = "";
            public string EventTypeEnumerated { get; private set; } = "";
            public int InputId { get; private set; }
            public int IoBoardId { get; private set; }
            public int LinkedEvent { get; private set; }
            public bool OnLineInd { get; private set; }
            public int OutputId { get; private set; }
            public int SubAddress { get; private set; }
            public int UserId { get; private set; }
            public string Username { get; private set; } = "";

            public static EventView Parse(string text)
            {
                var view = new EventView();
                foreach (var field in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pair = SplitPair(field, '=');
                    if (pair == null)
                    {
                        continue;
                    }

                    var value = Uri.UnescapeDataString(pair[1]);
                    switch (pair[0])
                    {
                        case "AcuStatus": view.AcuStatus = ToInt(value); break;
                        case "Address": view.Address = ToInt(value); break;
                        case "CardNumber": view.CardNumber = ToInt(value); break;
                        case "Details": view.Details = value; break;
                        case "DeviceName": view.DeviceName = value; break;
                        case "EventDate": view.EventDate = value; break;
                        case "EventDateTime": view.EventDateTime = ToDateTime(value); break;
                        case "EventDescription": view.EventDescription = value; break;
                        case "EventId": view.EventId = ToInt(value); break;
                        case "EventSubDescription": view.EventSubDescription = value; break;
                        case "EventSubType": view.EventSubType = ToInt(value); break;
                        case "EventSubTypeEnumerated": view.EventSubTypeEnumerated = value; break;
                        case "EventTime": view.EventTime = value; break;
                        case "EventType": view.EventType = (short)ToInt(value); break;
                        case "EventTypeDescription": view.EventTypeDescription = value; break;
                        case "EventTypeEnumerated": view.EventTypeEnumerated = value; break;
                        case "InputId": view.InputId = ToInt(value); break;
                        case "IoBoardId": view.IoBoardId = ToInt(value); break;
                        case "LinkedEvent": view.LinkedEvent = ToInt(value); break;
                        case "OnLineInd": view.OnLineInd = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase); break;
                        case "OutputId": view.OutputId = ToInt(value); break;
                        case "SubAddress": view.SubAddress = ToInt(value); break;
                        case "UserId": view.UserId = ToInt(value); break;
                        case "Username": view.Username = value; break;
                    }
                }

                return view;
            }

            private static int ToInt(string value)
            {
                int result;
                return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            }

            private static DateTime ToDateTime(string value)
            {
                DateTime result;
                return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
            }
        }
    }
}
