using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Forms;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.Extensions;
using System;
using System.IO.Ports;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Serial gate controller driver. It reads barcode reports shaped as
    /// "R&lt;gate&gt;:&lt;barcode&gt;" followed by TerminatingCharacter and opens gates with
    /// "G&lt;gate&gt;:&lt;time&gt;".
    /// </summary>
    public class DriverNortech : Nortech, IDriver, IDriverTestable
    {
        #region Constants

        /// <summary>
        /// The line settings are fixed at 9600 baud, 8 data bits, no parity and one stop bit. They
        /// are not configurable per device.
        /// </summary>
        private const int PORT_BAUD_RATE = 9600;
        private const Parity PORT_PARITY = Parity.None;
        private const int PORT_DATA_BITS = 8;
        private const StopBits PORT_STOP_BITS = StopBits.One;

        private const string COMMS_STAR = "*";
        private const string COMMS_AT = "@";
        private const string COMMS_NEWLINE = "\n"; // 10
        private const string COMMS_CARRIAGE_RETURN = "\r"; // 13
        private const string COMMS_COLON = ":";
        private const string COMMS_BARCODE_COMMAND = "R";
        private const string COMMS_GATE_COMMAND = "G";

        /// <summary>
        /// The shortest message accepted has four characters, for example "R0:1".
        /// </summary>
        private const int MINIMUM_MESSAGE_LENGTH = 4;

        #endregion

        #region Fields

        private SerialPort _port;
        /// <summary>
        /// Holds an incomplete message between DataReceived events.
        /// </summary>
        private string _buffer = String.Empty;

        #endregion

        #region Events

        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;

        #endregion

        #region Primary Methods

        public void DeviceInitialize()
        {
            // Validate port name exists
            Boolean foundPort = false;
            // Port names are compared as exact strings, so the comparison is case-sensitive.
            foreach (string currPort in SerialPort.GetPortNames())
            {
                if (currPort == PortName)
                {
                    foundPort = true;
                }
            }

            if (!foundPort)
            {
                throw new DriverInitialisationFailure(Strings.EXCEPTION_PORTNOTEXISTS.Format(PortName));
            }

            try
            {
                _port = new SerialPort(PortName, PORT_BAUD_RATE, PORT_PARITY, PORT_DATA_BITS, PORT_STOP_BITS);
                // The handler is attached before Open, so data arriving right after opening still
                // reaches it.
                _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
                _port.Open();
                _port.PollDataReceivedUnderMono(_port_DataReceived);
            }
            catch (Exception ex)
            {
                // Any failure while opening is rethrown as DriverInitialisationFailure carrying
                // only the original message.
                throw new DriverInitialisationFailure(ex.Message);
            }
        }

        public void DeviceTerminate()
        {
            // Can be called before DeviceInitialize or more than once.
            if (_port != null && _port.IsOpen)
            {
                _port.Close();
            }
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_NORTECH;
        }

        public override string GetDeviceDetails()
        {
            return Strings.DETAILS_NORTECH.Format(PortName);
        }

        public override string GetDeviceDescription()
        {
            return PortName + ";" + GateList + ";" + GateOpenTime.ToString();
        }

        public void DeviceTest()
        {
            string[] gates = GetGates();
            var initialGate = "";
            // With an empty gate list, the test dialog starts with an empty gate.
            if (gates.Length > 0)
            {
                initialGate = gates[0];
            }
            using (var frmTest = new frmBarcodeScanTest())
            {
                frmTest.OnOpenGate += Test_OnOpenGate;
                frmTest.OnScanBarcode += Test_OnScanBarcode;
                frmTest.InitializeMe(initialGate);
                frmTest.ShowDialog();
                // The handlers are detached once the modal dialog closes, before it is disposed.
                frmTest.OnOpenGate -= Test_OnOpenGate;
                frmTest.OnScanBarcode -= Test_OnScanBarcode;
            }
        }

        private void Test_OnScanBarcode(object sender, Tuple<string, string> e)
        {
            // Item1 is the barcode and Item2 is the gate. An empty barcode raises nothing.
            if (!String.IsNullOrEmpty(e.Item1) && OnBarcodeReceived != null)
            {
                OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, e.Item1, e.Item2));
            }
        }

        private void Test_OnOpenGate(object sender, string e)
        {
            if (!String.IsNullOrEmpty(e))
            {
                OpenGate(e);
            }
        }
        #endregion

        #region Comms Methods

        private void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // This runs on a serial-port worker thread. ReadExisting returns whatever has arrived,
            // which can be part of a message or more than one. A nested run (below) finds its
            // messages in _buffer and reads nothing.
            string strLine = _buffer.Contains(TerminatingCharacter) ? string.Empty : _port.ReadExisting();
            String strMessage = _buffer + strLine;
            _buffer = string.Empty;

            // A chunk that is only a bare "*" is a heartbeat, so it is dropped without touching
            // the buffer.
            if (strMessage == COMMS_STAR) // Ignore heartbeat
            {
                return;
            }

            // Some LPR installations would also send a heartbeat signal (*) and return signals (@)
            // that we need to discard
            strMessage = strMessage.Replace(COMMS_STAR, String.Empty);
            // These characters are removed anywhere in the text, including inside a barcode.
            strMessage = strMessage.Replace(COMMS_AT, String.Empty);

            if (!strMessage.Contains(TerminatingCharacter))
            {
                // With no terminator yet, the whole text is kept and joined with the next chunk.
                _buffer = strMessage;
                return;
            }
            else
            {
                // The text after the last terminator is kept. Messages before the last one are
                // handled first by a nested run. For example, with terminator "\r",
                // "R1:12\rR2:3\rR3" handles "R1:12", then "R2:3", and keeps "R3".
                string strRest = strMessage.Substring(strMessage.LastIndexOf(TerminatingCharacter) + 1);
                strMessage = strMessage.Substring(0, strMessage.LastIndexOf(TerminatingCharacter));
                if (strMessage.Contains(TerminatingCharacter))
                {
                    _buffer = strMessage.Substring(0, strMessage.LastIndexOf(TerminatingCharacter) + 1);
                    _port_DataReceived(sender, e);
                    strMessage = strMessage.Substring(strMessage.LastIndexOf(TerminatingCharacter) + 1);
                }
                _buffer = strRest;
            }


            // Clean up message incase the device uses a null terminating character
            // This replacement does not occur for the above reason
            strMessage = strMessage.Replace(COMMS_NEWLINE, string.Empty);
            strMessage = strMessage.Replace(COMMS_CARRIAGE_RETURN, String.Empty);

            // Validate
            // Example: R0:1234
            if (strMessage.Length < MINIMUM_MESSAGE_LENGTH) // Too short
            {
                if (OnBarcodeError != null)
                {
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Nortech message too short (message=" + strMessage + ")"));
                }
                return;
            }
            if (!strMessage.Contains(COMMS_COLON)) // Missing colon
            {
                if (OnBarcodeError != null)
                {
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Nortech message does not include colon (message=" + strMessage + ")"));
                }
                return;
            }
            // Any message that does not start with "R" is reported as an error instead of being
            // passed on.
            if (!strMessage.StartsWith(COMMS_BARCODE_COMMAND)) // We only capture "R*:" messages, everything else we ignore
            {
                if (OnBarcodeError != null)
                {
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Nortech message does not start with 'R' (message=" + strMessage + ")"));
                }
                return;
            }

            // The gate is the text between "R" and the first colon, so "R12:ABC" gives "12".
            // "R:ABC" gives an empty string and fails the parse.
            string strGateNumber = strMessage.Substring(1, strMessage.IndexOf(COMMS_COLON) - 1);
            int intGateNumber = 0;
            if (!int.TryParse(strGateNumber, out intGateNumber))
            {
                if (OnBarcodeError != null)
                {
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Nortech message gate number not numeric (message=" + strMessage + ")"));
                }
                return;
            }


            // The barcode is everything after the first colon, so "R12:" yields an empty barcode.
            string strBarcode = strMessage.Substring(strMessage.IndexOf(COMMS_COLON) + 1);
            if (OnBarcodeReceived != null)
            {
                // The gate is re-formatted from the parsed int, so "R01:..." is reported as gate
                // "1".
                OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, strBarcode, intGateNumber.ToString()));
            }
        }

        public override void OpenGate(string gateNumber)
        {
            // Does nothing until DeviceInitialize has opened the port, or after DeviceTerminate.
            if (_port != null && _port.IsOpen)
            {
                // For example, gate "3" with GateOpenTime 5 sends "G3:05" followed by
                // TerminatingCharacter.
                string strCommand = COMMS_GATE_COMMAND + gateNumber + COMMS_COLON + GetGateOpenTime() + TerminatingCharacter;

                _port.Write(strCommand);
            }
        }

        public override bool HasGateNumber(string gateNumber)
        {
            // Every gate number is accepted. GateList is not consulted here.
            return true;
        }

        private string GetGateOpenTime()
        {
            // Pads to at least two digits, so 5 becomes "05" and 123 stays "123".
            return GateOpenTime.ToString("00");
        }



        #endregion

    }
}
