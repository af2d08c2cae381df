using System.IO.Ports;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Serial till drawer. No port is held open between uses, so DeviceTerminate has nothing to
    /// release.
    /// </summary>
    public class DriverSerialTillDrawer : SerialTillDrawer, IDriver, IDriverTestable
    {
        #region Public Members
        /// <exception cref="DriverInitialisationFailure">Throws exception if SerialPort does not exist</exception>
        public void DeviceInitialize()
        {
            // Initialization only confirms that the port name exists. A port busy elsewhere shows
            // up only when OpenDrawer runs.
            bool ok = false;

            //check the serial port exists
            string[] ports = SerialPort.GetPortNames();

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
        }

        public void DeviceTerminate()
        {
            //no terminater needed
        }

        /// <summary>
        /// This physically opens the drawer.
        /// </summary>
        public void DeviceTest()
        {
            // Testing the test button, which will open the cash drawer.
            OpenDrawer();
        }

        /// <summary>
        /// The port uses the SerialPort defaults of 9600 baud, 8N1. It is opened, written and
        /// closed on every call, and exceptions from Open or Write reach the caller.
        /// </summary>
        public override void OpenDrawer()
        {
            using SerialPort port = new()
            {
                PortName = PortName,
                // One byte per character, so codes above 127 (e.g. 250) go out as they are.
                Encoding = System.Text.Encoding.GetEncoding(28591)
            };
            port.Open();
            port.Write(PopCodeAscii);
            port.Close();
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_TILLDRAWER_SERIAL;
        }

        public override string GetDeviceDetails()
        {
            return Strings.DETAILS_TILLDRAWER_SERIAL.Format(PortName);
        }
        #endregion
    }
}
