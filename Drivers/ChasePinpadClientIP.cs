using Torrador.DeviceManager.Shared;
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Sends requests to the terminal over one TCP connection and polls for its reply with a
    /// Windows Forms timer, so all reads run on the UI thread.
    /// </summary>
    public class ChasePinpadClientIP : IChasePinpadClient
    {
        private TcpClient _tcpClient;
        private Timer _timer;
        private Timer _timerHeartBeat;

        /// <summary>
        /// A reply frame to the last request (the heartbeat is not passed on).
        /// </summary>
        public event Action<byte[]> OnResponseReceived;

        /// <summary>
        /// Reading the reply failed, the terminal closed the connection or its heartbeat stopped.
        /// </summary>
        public event Action<string> OnLinkError;

        public string IpAddress { get; set; }

        public int IpPort { get; set; }

        public ChasePinpadClientIP(string ipAddress, int ipPort)
        {
            IpAddress = ipAddress;
            IpPort = ipPort;

            _timer = new Timer();
            _timer.Tick += _timer_Tick;
            _timer.Enabled = false;

            _timerHeartBeat = new Timer();
            _timerHeartBeat.Tick += _timerHeartBeat_Tick;
            // The terminal's heartbeat is expected within 15000 ms, which is 15 seconds.
            _timerHeartBeat.Interval = 15000;
            _timerHeartBeat.Enabled = false;

            _tcpClient = new TcpClient();
        }

        /// <summary>
        /// Stopping first means the tick is not re-entered while a read is handled. Until the reply
        /// frame arrives the timer is started again, and only data already received is read, so
        /// the UI thread never waits in Read.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            // Stop the timer
            _timer.Stop();

            // Try to read the data
            var bytes = new byte[1024];

            try
            {
                // Readable means data has arrived or the terminal has closed the connection.
                if (!_tcpClient.Client.Poll(0, SelectMode.SelectRead))
                {
                    _timer.Start();
                    return;
                }

                // Read the data to the buffer
                var bytesRead = _tcpClient.GetStream().Read(bytes, 0, 1024);

                // Check - did we get data back?
                if (bytes != null && bytesRead != 0)
                {
                    // Process the message to see what type it is
                    ChasePinpadMessageType messageType = ProcessMessage(bytes, bytesRead, out byte[] response);

                    // Check the message type
                    if (messageType == ChasePinpadMessageType.E_HEARTBEAT)
                    {
                        // Stop followed by Start restarts the full 15-second interval, so each
                        // heartbeat moves the deadline forward.
                        _timerHeartBeat.Stop();
                        _timerHeartBeat.Start();
                    }
                    else if (messageType == ChasePinpadMessageType.E_CORRECTFRAME)
                    {
                        _timerHeartBeat.Stop();
                        OnResponseReceived?.Invoke(response);
                        return;
                    }

                    _timer.Start();
                }
                else
                {
                    _timerHeartBeat.Stop();
                    OnLinkError?.Invoke("The terminal closed the connection");
                }
            }
            catch (Exception ex)
            {
                _timerHeartBeat.Stop();
                OnLinkError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Neither a heartbeat nor the reply came within the interval: the terminal is taken as
        /// gone, polling stops and the request ends with a link error.
        /// </summary>
        private void _timerHeartBeat_Tick(object sender, EventArgs e)
        {
            _timerHeartBeat.Stop();
            _timer.Stop();
            OnLinkError?.Invoke("No heartbeat from the terminal");
        }

        public void Connect()
        {
            _tcpClient.Connect(IpAddress, IpPort);
        }

        /// <summary>
        /// Stops polling and closes the connection.
        /// </summary>
        public void Close()
        {
            _timer.Stop();
            _timerHeartBeat.Stop();
            _tcpClient.Close();
        }

        public void SendPaymentRequest(string dataString)
        {
            // Convert the data string to a byte array
            byte[] bytes = null;
            bytes = SharedUtilities.HexStringToByteArray(dataString, 0, 0);

            // Send the message to the device
            _tcpClient.GetStream().Write(bytes, 0, bytes.Length);

            // Start the timer wait for the response
            _timer.Interval = 50;
            // The first read is attempted 50 ms after the request is written.
            _timer.Start();

            // ... and start the hearbeat timer
            _timerHeartBeat.Enabled = true;
        }

        /// <summary>
        /// Bytes of 17 only count as a heartbeat. Heartbeats read together with what follows them
        /// are passed over; two or more bytes after them form a frame, copied out to the end of
        /// what was read. A single other byte is an error frame.
        /// </summary>
        private ChasePinpadMessageType ProcessMessage(byte[] message, int size, out byte[] response)
        {
            response = null;

            int start = 0;
            while (start < size && message[start] == 17)
                start++;

            // Check for a heart beat
            if (start == size)
            {
                return ChasePinpadMessageType.E_HEARTBEAT;
            }

            // Is it a message frame?
            if (size - start >= 2)
            {
                response = new byte[size - start];

                Array.Copy(message, start, response, 0, size - start);

                return ChasePinpadMessageType.E_CORRECTFRAME;
            }

            return ChasePinpadMessageType.E_ERRORFRAME;
        }
    }
}
