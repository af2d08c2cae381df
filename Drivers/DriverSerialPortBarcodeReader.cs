/*
 * Reads barcodes from a serial scanner and raises them as events. DeviceInitialize checks that
 * PortName is among the system's port names, then opens it at 9600 baud, 8 data bits, no parity
 * and one stop bit, and hooks the data handler. That handler gathers each scan into one string and
 * passes it to Receive, which strips the terminating character and sentinels. GetBarcode then
 * splits off a scanner number before OnBarcodeReceived is raised. DeviceTerminate closes the port,
 * and DeviceTest raises the same event from scans typed into a test dialog.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Drivers.Forms;
using Torrador.DeviceManager.Shared.Extensions;

#nullable enable
namespace Torrador.DeviceManager.Drivers
{
    public class DriverSerialPortBarcodeReader : SerialPortBarcodeReader, IDriver, IDriverTestable
    {
        #region Constants
        private const int PORT_BAUD_RATE = 9600;
        private const Parity PORT_PARITY = Parity.None;
        private const int PORT_DATA_BITS = 8;
        private const StopBits PORT_STOP_BITS = StopBits.One;
        #endregion

        #region Fields
        private SerialPort _port;
        #endregion

        #region Events
        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;
        #endregion

        #region IDriver Members
        /// <exception cref="DriverInitialisationFailure">Throws exception if SerialPort does not exist or there's an IO error</exception>
        public void DeviceInitialize()
        {
            bool ok = false;

            //check the serial port exists
            string[] ports = SerialPort.GetPortNames();

            // The match is exact string equality, and the loop keeps running after a match.
            foreach (string port in ports)
            {
                if (port == PortName)
                {
                    ok = true;
                }
            }

            if (!ok)
            {
                throw new DriverInitialisationFailure(Strings.EXCEPTION_PORTNOTEXISTS.Format(PortName));
            }

            try
            {
                _port = new SerialPort(PortName,
                                        PORT_BAUD_RATE,
                                        PORT_PARITY,
                                        PORT_DATA_BITS,
                                        PORT_STOP_BITS);
                _port.DataReceived += _port_DataReceived;
                _port.Open();
                _port.PollDataReceivedUnderMono(_port_DataReceived);
            }
            catch (Exception e)
            {
                // Any failure from the constructor, hooking or Open is rethrown as
                // DriverInitialisationFailure carrying only the original message; if Open is what
                // failed, _port stays set but not open.
                throw new DriverInitialisationFailure(e.Message);
            }
        }

        public void DeviceTerminate()
        {
            // _port is null if DeviceInitialize never ran or failed before constructing it; the
            // IsOpen check skips a port whose Open failed.
            if (_port is not null && _port.IsOpen)
            {
                _port.Close();
            }
        }
        #endregion

        #region Device Members
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_SERIALPORTBARCODEREADER;
        }

        public override string GetDeviceDetails()
        {
            return Strings.DETAILS_SERIALPORTBARCODEREADER.Format(PortName);
        }
        #endregion

        #region Private Members
        private void Receive(string data)
        {
            //if there is a terminating char configured look for it
            if (TerminatingCharacter != string.Empty)
            {
                //if the terminating character is not received
                if (!data.Contains(TerminatingCharacter))
                {
                    // A read with no terminating character raises only the error event, so no
                    // partial barcode is reported.
                    OnBarcodeError?.Invoke(this, new BarcodeErrorEventArgs(this, "Terminating character not received"));
                    return;
                }
                else
                {
                    // Replace removes every occurrence, not only the trailing one; the same holds
                    // for both sentinels below.
                    data = data.Replace(TerminatingCharacter, string.Empty);
                }
            }

            //if there is a start sentinel configured then remove it
            if (SerialPortStartSentinel != string.Empty)
            {
                data = data.Replace(SerialPortStartSentinel, string.Empty);
            }

            if (SerialPortEndSentinel != string.Empty)
            {
                data = data.Replace(SerialPortEndSentinel, string.Empty);
            }

            string barcode = GetBarcode(data, out string scannerNumber);

            // IsMemberNo is passed through here, unlike the test path, which uses the constructor
            // without it.
            OnBarcodeReceived?.Invoke(this, new BarcodeReceivedEventArgs(this, barcode, scannerNumber, IsMemberNo));
        }

        /// <summary>
        /// SerialPort raises this on its own thread, and one scan can arrive over several events.
        /// Reading repeats until a wait of MaxTimeBetweenChars yields nothing, so the barcode
        /// reaches Receive as one string. An event for bytes an earlier run already read finds
        /// nothing and raises nothing.
        /// </summary>
        private void _port_DataReceived(object? sender, SerialDataReceivedEventArgs e)
        {
            string existing = _port!.ReadExisting();
            if (existing == string.Empty)
            {
                return;
            }
            string received = existing;
            // For example, if "123" arrives and then "45\r" comes within MaxTimeBetweenChars, the
            // loop reads both, waits once more, finds nothing and passes "12345\r" to Receive.
            while (existing != string.Empty)
            {
                Thread.Sleep(MaxTimeBetweenChars);
                // Mono's ReadExisting waits for data when none has come.
                existing = _port.BytesToRead > 0 ? _port.ReadExisting() : string.Empty;

                received += existing;
            }

            Receive(received);
        }

        private string GetBarcode(string data, out string scannerNumber)
        {
            string barcode = string.Empty;
            // This is the fallback: a scanner number found in the data replaces it below.
            scannerNumber = ScannerNumber.ContainsData() ? ScannerNumber : string.Empty;

            // Empty or whitespace-only data is returned unchanged, with the configured scanner
            // number.
            if (string.IsNullOrEmpty(data) || data.Trim().Length == 0)
            {
                return data;
            }

            // Without a usable separator the whole string is the barcode.
            if (string.IsNullOrEmpty(ScannerNumberSeparator) || ScannerNumberSeparator.Trim().Length == 0)
            {
                return data;
            }

            //check if there is an additional replacement seperator
            string[] parts = data.Split([ScannerNumberSeparator], StringSplitOptions.None);

            //if the barcode and sentinel are not simply separated by the character           
            if (parts.Length > 0)
            {
                // Split always returns at least one element, so the barcode is the text before the
                // first separator. With separator "|", "12345|07" gives barcode "12345" and
                // scanner number "07", and any parts after the second are dropped.
                barcode = parts[0];
            }

            if (parts.Length > 1)
            {
                scannerNumber = parts[1];
            }

            return barcode;
        }
        #endregion

        public void DeviceTest()
        {
            using frmBarcodeScanTest frm = new frmBarcodeScanTest();
            frm.HideOpenGateTest();
            frm.InitializeMe(ScannerNumber);
            // The handler is attached only while the modal dialog is open. Removing it with a new
            // delegate works because delegates to the same method on the same instance compare
            // equal.
            frm.OnScanBarcode += new EventHandler<Tuple<string, string>>(Test_OnScanBarcode);
            frm.ShowDialog();
            frm.OnScanBarcode -= new EventHandler<Tuple<string, string>>(Test_OnScanBarcode);
        }

        private void Test_OnScanBarcode(object? sender, Tuple<string, string> e)
        {
            // Empty scans from the dialog are ignored.
            if (!string.IsNullOrEmpty(e.Item1))
            {
                OnBarcodeReceived?.Invoke(this, new BarcodeReceivedEventArgs(this, e.Item1, e.Item2));
            }
        }
    }
}
