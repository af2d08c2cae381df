using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Ievo fingerprint reader reached over TCP at IpAddress:IpPort. The reader sends a line for each
    /// finger placed on one of its two scanners: "MATCH &lt;scanner&gt; &lt;id&gt;" when the finger is
    /// enrolled, "NOMATCH &lt;scanner&gt;" when it is not. A match becomes a barcode (the id) with that
    /// scanner's configured number, ScannerNumber1 or ScannerNumber2, as its scanner number; anything
    /// else is only logged. A dropped connection is made again until the device is terminated.
    /// </summary>
    public class DriverIevoFingerPrintReader : IevoFingerPrintReader, IDriver
    {
        private const int ConnectTimeout = 5000;
        private const int ReconnectDelay = 5000;

        public override event BarcodeReceivedHandler OnBarcodeReceived;

        private TcpClient _tcp;
        private ManualResetEvent _stop;

        /// <summary>
        /// Connects to the reader; a reader that cannot be reached fails the initialisation.
        /// </summary>
        public void DeviceInitialize()
        {
            try
            {
                _tcp = connect();
            }
            catch (Exception ex)
            {
                throw new DriverInitialisationFailure(string.Format("Ievo fingerprint reader at {0}:{1} cannot be reached: {2}", IpAddress, IpPort, ex.Message));
            }

            addLog(string.Format("Connected to {0}:{1}", IpAddress, IpPort));
            _stop = new ManualResetEvent(false);
            new Thread(receive) { IsBackground = true, Name = "Ievo fingerprint reader" }.Start();
        }

        public void DeviceTerminate()
        {
            if (_stop != null)
            {
                _stop.Set();
            }

            var tcp = _tcp;
            if (tcp != null)
            {
                tcp.Close();
            }
        }

        private TcpClient connect()
        {
            var tcp = new TcpClient();
            try
            {
                if (!tcp.ConnectAsync(IpAddress, IpPort).Wait(ConnectTimeout))
                {
                    throw new TimeoutException("no answer within " + ConnectTimeout + " ms");
                }
            }
            catch (AggregateException ex)
            {
                tcp.Close();
                throw ex.InnerException;
            }
            catch
            {
                tcp.Close();
                throw;
            }

            return tcp;
        }

        private void receive()
        {
            while (!_stop.WaitOne(0))
            {
                try
                {
                    if (_tcp == null)
                    {
                        _tcp = connect();
                        addLog(string.Format("Connected again to {0}:{1}", IpAddress, IpPort));
                    }

                    var reader = new StreamReader(_tcp.GetStream(), Encoding.ASCII);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        processLine(line);
                    }

                    addLog("The reader closed the connection");
                }
                catch (Exception ex)
                {
                    if (!_stop.WaitOne(0))
                    {
                        addLog("Connection error: " + ex.Message);
                    }
                }

                if (_tcp != null)
                {
                    _tcp.Close();
                    _tcp = null;
                }

                _stop.WaitOne(ReconnectDelay);
            }
        }

        private void processLine(string line)
        {
            addLog("Received: " + line);

            var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3 || parts[0] != "MATCH")
            {
                return;
            }

            string scannerNumber;
            if (parts[1] == "1")
            {
                scannerNumber = ScannerNumber1;
            }
            else if (parts[1] == "2")
            {
                scannerNumber = ScannerNumber2;
            }
            else
            {
                addLog("Unknown scanner " + parts[1]);
                return;
            }

            if (OnBarcodeReceived != null)
            {
                OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, parts[2], scannerNumber));
            }
        }

        /// <summary>
        /// Logging is off when Logfile is empty; a failure to write is ignored.
        /// </summary>
        private void addLog(string message)
        {
            if (string.IsNullOrEmpty(Logfile))
            {
                return;
            }

            try
            {
                File.AppendAllText(Logfile, DateTime.Now.ToString() + ": " + message + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
