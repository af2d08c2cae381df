using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.TcpIp;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Text;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    /// <summary>
    /// Provides Json data through a TCP_Client class
    /// </summary>
    public class JsonInterfaceController
    {
        private TCP_Client _client;
        private List<byte> _datagramReceived;

        public string ClientName { get; private set; }

        /// <summary>
        /// Gets the endbyte which identifies the end of a new package
        /// </summary>
        public byte EndOfFrame { get; private set; }

        /// <summary>
        /// Gets the password
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets the starting byte which identifies the beginning of a new package
        /// </summary>
        public byte StartOfFrame { get; private set; }

        /// <summary>
        /// Occurs, if this interface was closed down
        /// </summary>
        public event EventHandler ClientDisconnected;

        /// <summary>
        /// Occurs, if an error occured
        /// </summary>
        public event ErrorEventHandler ClientError;

        /// <summary>
        /// Occurs, if this interaface received new json data
        /// </summary>
        public event DataReceivedEventHandler DataReceived;

        /// <summary>
        /// Initializes a new JSON interface
        /// </summary>
        public JsonInterfaceController()
        {
            _client = new TCP_Client();
            _client.OpenTimeout = 5000;
            _client.ReadTimeout = 1000;

            _client.DataReceived += new TCP_Client.DataReceivedEventHandler(Client_DataReceived);
            _client.Disconnected += new EventHandler(Client_Disconnected);
            _client.Error += new TCP_Client.ErrorEventHandler(Client_Error);

            // Holds bytes received but not yet consumed as a complete frame. A partial frame stays
            // here until the next chunk arrives.
            _datagramReceived = new List<byte>();
        }

        /// <summary>
        /// Callback function which gets entered by the TCP_Client class if this interface received array of bytes
        /// </summary>
        /// <param name="data">Array of received bytes</param>
        private void Client_DataReceived(byte[] data)
        {
            ProcessReceivedData(data);
        }

        /// <summary>
        /// Callback function which gets entered by the TCP_Client class, if the connection was closed
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        private void Client_Disconnected(object Sender, EventArgs Args)
        {
            if (ClientDisconnected != null)
                ClientDisconnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Callback function which gets entered by the TCP_Client class, if an error occured
        /// </summary>
        /// <param name="message"></param>
        private void Client_Error(string message)
        {
            if (ClientError != null)
                ClientError(message);
        }

        /// <summary>
        /// Closes the TCP Client connection
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            _client.Disconnect();
            return !_client.IsConnected;
        }

        /// <summary>
        /// Decompresses a base64 encoded gzip string
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        private static string DecompressString(string inputString)
        {
            string result = String.Empty;

            byte[] gZipBuffer;

            // Null or empty input gives an empty string. Otherwise the input must be base64 of
            // gzip data whose content is UTF-8 text.
            if (!String.IsNullOrEmpty(inputString))
            {
                using (var memoryStream = new MemoryStream())
                {
                    gZipBuffer = Convert.FromBase64String(inputString);
                    using (var compresssedStream = new MemoryStream(gZipBuffer, false))
                    {
                        using (var zipStream = new GZipStream(compresssedStream, CompressionMode.Decompress))
                        {
                            Utils.CopyTo(zipStream, memoryStream);
                        }
                    }

                    var buffer = memoryStream.ToArray();

                    result = Encoding.UTF8.GetString(buffer);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates an array of bytes from a string
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private byte[] GetCommandData(String request)
        {
            // Only the exact Environment.NewLine sequence is removed. This keeps the indented JSON
            // from CreateJsonFromCommand on one frame.
            string cleansedString = request.Replace(Environment.NewLine, "");

            // A frame is StartOfFrame, the UTF-8 text, then EndOfFrame. For example, with 0x02 and
            // 0x03, "{}" goes out as 02 7B 7D 03.
            List<byte> commandData = new List<byte> { StartOfFrame };
            commandData.AddRange(Encoding.UTF8.GetBytes(cleansedString));
            commandData.Add(EndOfFrame);


            return commandData.ToArray();
        }

        /// <summary>
        /// Opens a connection by the TCP_Client class
        /// </summary>
        /// <param name="remoteLocation">IP address of the remote computer.</param>
        /// <param name="port">The remote port.</param>
        /// <param name="startOfFrame">The starting byte which identifies the beginning of a new package</param>
        /// <param name="endOfFrame">The endbyte which identifies the end of a new package</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public bool Open(string remoteLocation, int port, byte startOfFrame, byte endOfFrame, string password, string clientName)
        {
            // Framing bytes, password and client name are stored before connecting, so they are in
            // place when the first data arrives.
            StartOfFrame = startOfFrame;
            EndOfFrame = endOfFrame;
            Password = password;
            ClientName = clientName;

            _client.Open(remoteLocation, port);
            // Returns the connection state as it is right after Open.
            return _client.IsConnected;
        }

        /// <summary>
        /// Processes the receives data to recognize valid commands and executes them
        /// </summary>
        /// <param name="receivedData">The received data.</param>
        private void ProcessReceivedData(byte[] receivedData)
        {
            try
            {
                _datagramReceived.AddRange(receivedData);

                // Loops while both frame bytes are buffered. When both frame bytes are 0, framing
                // is off and every buffered chunk is one message.
                while ((_datagramReceived.Contains(EndOfFrame) && _datagramReceived.Contains(StartOfFrame)) ||
                       (EndOfFrame == 0 && StartOfFrame == 0 && _datagramReceived.Count > 0))
                {
                    byte[] datagram = _datagramReceived.ToArray();

                    // The message starts just after the first StartOfFrame and ends at the next
                    // EndOfFrame. For example, buffer 41 02 7B 7D 03 42 with 02/03 gives start 2
                    // and end 4. Any bytes before StartOfFrame are consumed with the frame.
                    int startOfCommand = StartOfFrame == 0 ? 0 : Array.IndexOf(datagram, StartOfFrame) + 1;
                    int endOfCommand = (EndOfFrame == 0) ? datagram.Length : Array.IndexOf(datagram, EndOfFrame, startOfCommand);

                    // A message beginning with the 7-character "*ziped*" prefix has it cut off and
                    // the rest decompressed.
                    String message = Encoding.UTF8.GetString(datagram, startOfCommand, endOfCommand - startOfCommand);

                    // Decompress if the message is gziped
                    if (message.StartsWith("*ziped*")) message = DecompressString(message.Substring(7));

                    // Messages of two characters or fewer, such as "{}", are never passed on.
                    if (!string.IsNullOrEmpty(message) && message.Length > 2)
                        if (DataReceived != null)
                            DataReceived(message);

                    // Removes everything up to and including the end byte; in the example above
                    // that is 5 bytes. With framing off, endOfCommand is the buffer length, so the
                    // whole buffer is consumed.
                    _datagramReceived = Utils.Skip(_datagramReceived, endOfCommand + 1);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported, not rethrown. The bytes of the failing frame stay in the
                // buffer.
                if (ClientError != null)
                    ClientError(ex.Message + " Details:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends Json data through a TCP_Client connection
        /// </summary>
        /// <param name="json"></param>
        public void Send(string json)
        {
            // Does nothing when disconnected, and raises no error or event.
            if (_client.IsConnected)
                _client.Write(GetCommandData(json));
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }

        /// <summary>
        /// An event handler mechanism provided to handle if any error occured
        /// </summary>
        /// <param name="message"></param>
        public delegate void ErrorEventHandler(string message);

        /// <summary>
        /// An event handler mechanism provided to handle if any json data was received
        /// </summary>
        public delegate void DataReceivedEventHandler(string json);
    }
}
