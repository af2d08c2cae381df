/*
 * Drives two kinds of serial-port gate openers, each holding one `SerialPort` that is created and
 * opened in `DeviceInitialize`, written to by `OpenGate` and closed by `DeviceTerminate`.
 * Initialization first checks that the configured port name is among the system's port names, then
 * opens it with fixed line settings, and turns any failure into `DriverInitialisationFailure`. The
 * multi-gate driver runs at 9600 baud and writes the gate number in a text command. The
 * single-gate driver runs at 2400 baud and ignores the gate number. `OpenGate` writes only while
 * the port is open, so calls outside the `DeviceInitialize`/`DeviceTerminate` window do nothing.
 */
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
    /// Multi-gate variant: one port serves several gates, told apart by the number embedded in each
    /// command.
    /// </summary>
    public class DriverGateKickerMulti : GateKickerMulti, IDriver, IDriverTestable
    {
        /// <summary>
        /// Null until `DeviceInitialize` builds it; `OpenGate` and `DeviceTerminate` both test it
        /// for null and open state before use.
        /// </summary>
        private SerialPort _port;
        
        /// <summary>
        /// Fixed line settings (8 data bits, no parity, one stop bit); the device must use the same
        /// settings for the written text to arrive intact.
        /// </summary>
        private const int PORT_BAUD_RATE = 9600;
        private const Parity PORT_PARITY = Parity.None;
        private const int PORT_DATA_BITS = 8;
        private const StopBits PORT_STOP_BITS = StopBits.One;

        public void DeviceInitialize()
        {
            bool portExists = false;

            // Exact, case-sensitive match against the names the system reports; the loop keeps
            // running after a hit, which only sets the flag again.
            foreach (var pr in SerialPort.GetPortNames())
            {
                if (pr == PortName)
                {
                    portExists = true;
                }
            }

            if (!portExists)
            {
                // Checked before constructing the port so that a missing port gives its own
                // message rather than the text of whatever `Open` would throw.
                throw new DriverInitialisationFailure(Strings.EXCEPTION_PORTNOTEXISTS.Format(PortName));
            }

            try
            {
                _port = new SerialPort(PortName, PORT_BAUD_RATE, PORT_PARITY, PORT_DATA_BITS, PORT_STOP_BITS);
                _port.Open();
            }
            catch (Exception ex)
            {
                // Any error from construction or `Open`, such as the port being held by another
                // process, is rethrown with only its message kept.
                throw new DriverInitialisationFailure(ex.Message);
            }
        }

        public void DeviceTerminate()
        {
            // Does nothing if initialization never created the port or it is already closed, so it
            // can be called more than once.
            if (_port != null && _port.IsOpen)
            {
                _port.Close();
            }
        }

        public override string ToFriendlyName()
        {
            return "Gate Kicker Multi";
        }

        public override string GetDeviceDetails()
        {
            return $"Gate Kicker Multi {PortName}";
        }

        public override string GetDeviceDescription()
        {
            return PortName;
        }

        public void DeviceTest()
        {
            using (frmBarcodeScanTest frm = new frmBarcodeScanTest())
            {
                frm.InitializeMe("");
                frm.HideScanTest();
                // The handler is attached only for the modal dialog and removed once `ShowDialog`
                // returns, before the form is disposed.
                frm.OnOpenGate += Test_OnOpenGate;
                frm.ShowDialog();
                frm.OnOpenGate -= Test_OnOpenGate;
            }
        }

        private void Test_OnOpenGate(object sender, string e)
        {
            // Empty input from the form is ignored, so a bare "g" command is never written.
            if (!string.IsNullOrEmpty(e))
            {
                OpenGate(e);
            }
        }

        public override void OpenGate(string gateNumber)
        {
            // Until DeviceInitialize succeeds, and after DeviceTerminate, no port is open, and the
            // request is silently dropped.
            if (_port != null && _port.IsOpen)
            {                
                // For example, gate "3" writes the six characters "g3", carriage return, line
                // feed.
                _port.Write($"g{gateNumber}\r\n");
            }
        }
    }


    /// <summary>
    /// Single-gate variant: every open command is identical whatever gate number is passed.
    /// </summary>
    public class DriverGateKicker : GateKicker, IDriver, IDriverTestable
    {
        private SerialPort _port;

        /// <summary>
        /// Same layout as the multi-gate driver, but at 2400 baud.
        /// </summary>
        private const int PORT_BAUD_RATE = 2400;
        private const Parity PORT_PARITY = Parity.None;
        private const int PORT_DATA_BITS = 8;
        private const StopBits PORT_STOP_BITS = StopBits.One;

        public void DeviceInitialize()
        {
            bool portExists = false;

            foreach (var pr in SerialPort.GetPortNames())
            {
                if (pr == PortName)
                {
                    portExists = true;
                }
            }

            if (!portExists)
            {
                throw new DriverInitialisationFailure(Strings.EXCEPTION_PORTNOTEXISTS.Format(PortName));
            }

            try
            {
                _port = new SerialPort(PortName, PORT_BAUD_RATE, PORT_PARITY, PORT_DATA_BITS, PORT_STOP_BITS);
                _port.Open();
            }
            catch (Exception ex)
            {
                throw new DriverInitialisationFailure(ex.Message);
            }
        }

        public void DeviceTerminate()
        {
            if (_port != null && _port.IsOpen)
            {
                _port.Close();
            }
        }

        public override string ToFriendlyName()
        {
            return "Gate Kicker";
        }

        public override string GetDeviceDetails()
        {
            return $"Gate Kicker {PortName}";
        }

        public override string GetDeviceDescription()
        {
            // `PortName` and `GateNumber` joined by a semicolon.
            return PortName + ";" + GateNumber;
        }

        public void DeviceTest()
        {            
            // `OpenGate` here ignores its argument, so an empty string suffices; the test writes
            // one command only if the port is open.
            OpenGate("");
        }

        public override void OpenGate(string gateNumber)
        {
            if (_port != null && _port.IsOpen)
            {                
                // The whole command is the single character "o"; `gateNumber` plays no part.
                _port.Write("o");
            }
        }

    }
}
