/*
 * Carries a payment cancellation from a device, forwarded by DeviceCollection.OnPaymentCancelled.
 * It holds the device and a message, both set by the constructor and writable afterwards, the same
 * shape as PaymentErrorEventArgs.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
    public class PaymentCancelledEventArgs : EventArgs
    {
        #region "Private Members"

        private Device m_Device;
        private string m_Message;
        #endregion

        #region "Constructors"

        public PaymentCancelledEventArgs(Device device, string message)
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
