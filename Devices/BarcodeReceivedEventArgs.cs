/*
 * Carries one barcode read by a device, forwarded by DeviceCollection.OnBarcodeReceived, with the
 * ScannerNumber and IsMemberNo values the device supplies. All four values stay writable after
 * construction, and the three constructors differ only in which values they set.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
    public class BarcodeReceivedEventArgs: EventArgs
    {
        #region "Private Fields"
        private Device m_Device;
        private string m_Barcode;
        private string m_ScannerNumber;
        private bool m_IsMemberNo;

        #endregion
        
        #region "Constructors"

        /// <summary>
        /// This is the only constructor that sets IsMemberNo.
        /// </summary>
        public BarcodeReceivedEventArgs(Device device, string barcode, string scannerNumber, bool isMemberNo)
        {
            m_Device = device;
            m_Barcode = barcode;
            m_ScannerNumber = scannerNumber;
            m_IsMemberNo = isMemberNo;
        }

        /// <summary>
        /// Leaves IsMemberNo at its default, false.
        /// </summary>
        public BarcodeReceivedEventArgs(Device device, string barcode, string scannerNumber)
        {
            m_Device = device;
            m_Barcode = barcode;
            m_ScannerNumber = scannerNumber;
        }

        /// <summary>
        /// ScannerNumber becomes an empty string rather than null, and IsMemberNo stays false.
        /// </summary>
        public BarcodeReceivedEventArgs(Device device, string barcode)
        {
            m_Device = device;
            m_Barcode = barcode;
            m_ScannerNumber = string.Empty;
        }

        #endregion
        #region "Properties"

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public string Barcode
        {
            get { return m_Barcode; }
            set { m_Barcode = value; }
        }

        public string ScannerNumber
        {
            get { return m_ScannerNumber; }
            set { m_ScannerNumber = value; }
        }

        public bool IsMemberNo
        {
            get { return m_IsMemberNo; }
            set { m_IsMemberNo = value; }
        }

        #endregion
    }
}
