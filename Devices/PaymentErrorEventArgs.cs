/*
 * Carries a payment error from a device, forwarded by DeviceCollection.OnPaymentError, as the
 * device plus a message. It has the same two fields as PaymentCancelledEventArgs, so only the type
 * tells the two events apart.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
    public class PaymentErrorEventArgs : EventArgs
    {
        #region "Private Members"

        private Device m_Device;
        private string m_Message;
        #endregion

        #region "Constructors"
        
        public PaymentErrorEventArgs(Device device, string message)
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
