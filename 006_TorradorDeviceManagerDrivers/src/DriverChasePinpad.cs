using Torrador.DeviceManager.Shared;
using System;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Builds sale and refund requests as hex text and hands them to ChasePinpadClientIP.
    /// </summary>
    public class DriverChasePinpad : Torrador.DeviceManager.Devices.ChasePinpad, Interfaces.IDriver
    {
        private Timer _timer;

        private ChasePinpadClientIP _pinpadClient;

        public DriverChasePinpad()
        {
            // Initialise the timer
            _timer = new Timer();
            _timer.Enabled = false;
        }

        public override string ToFriendlyName()
        {
            return "Chase Pinpad";
        }

        public override string GetDeviceDetails()
        {
            return $"{IpAddress}:{IpPort}";
        }

        public override string GetDeviceDescription()
        {
            return $"{IpAddress}:{IpPort}";
        }

        public void DeviceInitialize()
        {
            // Each call makes a new client and connection. RequestPayment relies on this having
            // run first.
            _pinpadClient = new ChasePinpadClientIP(IpAddress, IpPort);
            _pinpadClient.Connect();
        }

        public void DeviceTerminate()
        {
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly
            , bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, Torrador.DeviceManager.Devices.PinpadCardType cardType)
        {
            // Check - is it a refund?
            string szTnxCode;
            if (refund)
                // Refund
                szTnxCode = "03";
            else
                // Sale
                szTnxCode = "00";

            // Build the message
            var paymentMessage = BuildPaymentRequest(szTnxCode, GetAmountFormated(amount.ToString("c")), merchantReference);

            // Send the request to the payment device
            _pinpadClient.SendPaymentRequest(paymentMessage);
        }

        /// <summary>
        /// Pads to three digits, so 1 gives "001" and 10 gives "010". Numbers of three or more
        /// digits come back unchanged.
        /// </summary>
        public string FormatTagThreeDigit(int inTag)
        {
            string tag = inTag.ToString();

            if (tag.Length == 1)
                return $"00{tag}";

            if (tag.Length == 2)
                return $"0{tag}";

            return tag;
        }

        /// <summary>
        /// Each field starts with the 0x1C separator, written as hex "1C", followed by the ASCII
        /// text as hex. Empty text yields only the separator.
        /// </summary>
        public string FormatField(string asciiString)
        {
            string hexMessageField = "1C";

            if (asciiString.Length > 0)
                hexMessageField += SharedUtilities.ConvertToHex(asciiString);

            return hexMessageField;
        }

        private string GetAmountFormated(string szValue)
        {
            // Removes the currency symbol, thousands separators and decimal point, turns spaces
            // into zeros and trims leading zeros. For example "$0.05" becomes "005" and then "5".
            // An all-zero amount comes back as "0".
            string sAmount = szValue.Replace("$", "").Replace("£", "").Replace(",", "").Replace(".", "").Replace(' ', '0').TrimStart('0');

            if (sAmount == "")
            {
                sAmount = "0";
            }

            return sAmount;
        }

        /// <summary>
        /// Layout is the hex transaction code, then the tag 001 amount field, then the tag 010
        /// reference field, and each field is left out when its text is empty. A sale of 12.50
        /// gives hex("00") + "1C" + hex("0011250").
        /// </summary>
        public string BuildPaymentRequest(string szTnxCode, string szAmount, string sCustRef)
        {
            string hexRequestMessage = $"{SharedUtilities.ConvertToHex(szTnxCode)}";
            if (szAmount != "")
            {
                string tag1 = FormatTagThreeDigit(1);
                hexRequestMessage += FormatField(tag1 + szAmount);
            }

            if (sCustRef != "")
            {
                string tag10 = FormatTagThreeDigit(10);
                hexRequestMessage += FormatField(tag10 + sCustRef);
            }
            return hexRequestMessage;
        }
    }
}
