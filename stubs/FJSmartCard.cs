// Stand-in for the Fujitsu smartcard reader COM component (ProgID "FJSmartCard.CCDAReader"), which
// cannot be had here, and Mono has no COM activation. DriverFujitsuSmartcard finds this class by that
// name (Type.GetType) and calls it by late binding as it would call the COM object: PresentPin(pin),
// then GetDataItem(itemName) per field. The card reader itself is stubs/fujitsu_reader.py, reached over
// loopback TCP at TORRADOR_FJSMARTCARD_READER (host:port); without it the constructor fails, as creating
// the COM object fails where the Fujitsu component is not installed.
//
// Each instance opens its own connection at its first call (the reader keeps the presented PIN per
// connection); it closes when the instance is collected, as the driver drops and collects it after each
// request. Line protocol (UTF-8, "\n" ends a line, values percent-encoded as Uri.EscapeDataString):
//   client -> reader              reader -> client
//   PIN <pin>                     OK | ERR <message>        (wrong PIN, or no card in the reader)
//   GET <item name>               OK <value> | ERR <message> (no card; PIN not presented; an item the
//                                                             card does not hold reads as "")
// An ERR answer, or a reader that cannot be reached, throws a COMException with the message, as the COM
// component reports a failure.
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace FJSmartCard
{
    public class CCDAReader
    {
        public const string ReaderVariable = "TORRADOR_FJSMARTCARD_READER";

        private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(10);

        private readonly string _host;
        private readonly int _port;
        private TcpClient _tcp;
        private StreamReader _reader;
        private StreamWriter _writer;

        public CCDAReader()
        {
            var reader = Environment.GetEnvironmentVariable(ReaderVariable);
            if (string.IsNullOrWhiteSpace(reader))
            {
                throw new COMException("Class not registered (" + ReaderVariable + " is not set)");
            }

            var parts = reader.Split(':');
            _host = parts[0];
            _port = int.Parse(parts[1]);
        }

        ~CCDAReader()
        {
            _tcp?.Close();
        }

        public void PresentPin(string pin)
        {
            Request("PIN " + Uri.EscapeDataString(pin ?? ""));
        }

        public string GetDataItem(string itemName)
        {
            return Uri.UnescapeDataString(Request("GET " + Uri.EscapeDataString(itemName ?? "")));
        }

        private string Request(string line)
        {
            try
            {
                if (_tcp == null)
                {
                    _tcp = new TcpClient(_host, _port) { ReceiveTimeout = (int)AnswerTimeout.TotalMilliseconds };
                    var stream = _tcp.GetStream();
                    _reader = new StreamReader(stream, new UTF8Encoding(false));
                    _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                }

                _writer.WriteLine(line);
                var answer = _reader.ReadLine();
                if (answer == null)
                {
                    throw new IOException("the reader closed the connection");
                }

                if (answer == "OK" || answer.StartsWith("OK ", StringComparison.Ordinal))
                {
                    return answer.Length > 3 ? answer.Substring(3) : "";
                }

                throw new COMException(answer.StartsWith("ERR ", StringComparison.Ordinal) ? Uri.UnescapeDataString(answer.Substring(4)) : "Unexpected answer from the reader: " + answer);
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException)
            {
                throw new COMException("Smartcard reader not available at " + _host + ":" + _port + ": " + ex.Message);
            }
        }
    }
}
