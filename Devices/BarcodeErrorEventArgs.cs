/*
 * Carries a barcode error from a device, forwarded by DeviceCollection.OnBarcodeError. It holds
 * the device and a message, both set by the constructor and writable afterwards.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
    public class BarcodeErrorEventArgs: EventArgs
    {
        #region "Private Fields"

        private Device m_Device;
        private string m_Message;

        #endregion

        #region "Constructors"
        public BarcodeErrorEventArgs(Device device, string message)
        {
            m_Device = device;
            m_Message = message;
        }

        #endregion
        #region "Properties"

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        #endregion
    }
}
