/*
 * Drives a payment terminal over TCP. DeviceInitialize creates and connects a ChasePinpadClientIP,
 * and RequestPayment encodes a sale or refund as hex text and sends it through that client. The
 * client then raises either a reply or a link error, and this driver turns it into one of its four
 * payment events. Replies are not matched to requests; each reply raises an outcome for the device
 * as a whole.
 */
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Builds sale and refund requests as hex text and hands them to ChasePinpadClientIP. The
    /// terminal's reply echoes the transaction code and carries tagged fields (FS, 3-digit tag,
    /// text): 001 amount in minor units, 010 reference, 100 result ("00" approved, "99" cancelled
    /// on the terminal, anything else refused), 101 auth code, 102 message, 103 masked PAN,
    /// 104 card scheme, 105 terminal id.
    /// </summary>
    public class DriverChasePinpad : Torrador.DeviceManager.Devices.ChasePinpad, Interfaces.IDriver
    {
        /// <summary>
        /// Values of tag 100 in the reply; any other value, an empty one included, is raised as a
        /// refusal.
        /// </summary>
        private const string RESULT_APPROVED = "00";
        private const string RESULT_CANCELLED = "99";

        private Timer _timer;

        private ChasePinpadClientIP _pinpadClient;

        /// <summary>
        /// OnPaymentError is also raised for link errors and failed sends; the other three are
        /// raised only from PinpadClient_OnResponseReceived.
        /// </summary>
        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;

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
            // Each call closes the previous client and makes a new client and connection.
            // RequestPayment relies on this having run first.
            _pinpadClient?.Close();
            _pinpadClient = new ChasePinpadClientIP(IpAddress, IpPort);
            _pinpadClient.OnResponseReceived += PinpadClient_OnResponseReceived;
            // Link failures from the client (read error, closed connection, missing heartbeat)
            // surface as a payment error carrying the client's message.
            _pinpadClient.OnLinkError += message => OnPaymentError?.Invoke(this, new PaymentErrorEventArgs(this, message));
            _pinpadClient.Connect();
        }

        /// <summary>
        /// Does nothing if DeviceInitialize has not run.
        /// </summary>
        public void DeviceTerminate()
        {
            _pinpadClient?.Close();
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly
            , bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, Torrador.DeviceManager.Devices.PinpadCardType cardType)
        {
            // Check - is it a refund?
            string szTnxCode;
            // Only the refund flag chooses the transaction code: a refund sends 03 and anything
            // else sends 00.
            if (refund)
                // Refund
                szTnxCode = "03";
            else
                // Sale
                szTnxCode = "00";

            // Build the message
            var paymentMessage = BuildPaymentRequest(szTnxCode, GetAmountFormated(amount.ToString("0.00", CultureInfo.InvariantCulture)), merchantReference);

            // Send the request to the payment device; without a connection it fails here.
            try
            {
                _pinpadClient.SendPaymentRequest(paymentMessage);
            }
            catch (Exception ex)
            {
                OnPaymentError?.Invoke(this, new PaymentErrorEventArgs(this, ex.Message));
            }
        }

        /// <summary>
        /// Raises the outcome of the terminal's reply (layout in the class comment).
        /// </summary>
        private void PinpadClient_OnResponseReceived(byte[] response)
        {
            // Splits the ASCII reply on FS (0x1C). The leading echoed code, such as 00, is under
            // three characters and is dropped, and a repeated tag keeps its last value.
            var tags = new Dictionary<string, string>();
            foreach (var field in Encoding.ASCII.GetString(response).Split('\x1C'))
            {
                if (field.Length >= 3)
                    tags[field.Substring(0, 3)] = field.Substring(3);
            }
            // A tag absent from the reply reads as an empty string, never null.
            string Tag(int tag) => tags.TryGetValue(FormatTagThreeDigit(tag), out var value) ? value : "";

            // Tag 001 holds minor units, so 1250 becomes 12.50; a missing or non-integer value
            // gives 0.
            decimal amount = decimal.TryParse(Tag(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var minorUnits) ? minorUnits / 100 : 0;
            string result = Tag(100);

            // Approval and refusal both pass tags 105, 104 and 101 in that order. A refusal also
            // joins the result code and message, so 05 with DECLINED gives "05: DECLINED".
            if (result == RESULT_APPROVED)
                OnPaymentProcessed?.Invoke(this, new PaymentProcessedEventArgs(this, amount, 0, 0, "", "", "", DateTime.Now, "", Tag(105), Tag(104), 0, "", Tag(101), "", ""));
            else if (result == RESULT_CANCELLED)
                OnPaymentCancelled?.Invoke(this, new PaymentCancelledEventArgs(this, Tag(102)));
            else
                OnPaymentRefused?.Invoke(this, new PaymentRefusedEventArgs(this, OciusTransactionResult.CardholderRefused, amount, 0, 0, "", "", "", DateTime.Now, "",
                    Tag(105), Tag(104), 0, "", Tag(101), "", "", result + ": " + Tag(102)));
        }

        /// <summary>
        /// Pads a tag number to the three digits used as field keys: 1 gives 001, 10 gives 010, and
        /// 100 stays 100.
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
        /// Returns hex text starting with 1C, the FS separator byte, followed by the field run
        /// through ConvertToHex; an empty field yields only the separator.
        /// </summary>
        public string FormatField(string asciiString)
        {
            string hexMessageField = "1C";

            if (asciiString.Length > 0)
                hexMessageField += SharedUtilities.ConvertToHex(asciiString);

            return hexMessageField;
        }

        /// <summary>
        /// Turns the invariant "0.00" amount text into minor units by dropping currency signs,
        /// commas and the point, then leading zeros. So 12.50 gives 1250 and 0.05 gives 5, while
        /// 0.00 would be left empty and becomes 0.
        /// </summary>
        private string GetAmountFormated(string szValue)
        {
            string sAmount = szValue.Replace("$", "").Replace("£", "").Replace(",", "").Replace(".", "").Replace(' ', '0').TrimStart('0');

            if (sAmount == "")
            {
                sAmount = "0";
            }

            return sAmount;
        }

        /// <summary>
        /// Starts with the hex transaction code and adds the amount (001) and reference (010)
        /// fields only when they are non-empty. For code 00, amount 1250 and reference AB, the
        /// result is hex of 00, then 1C plus hex of 0011250, then 1C plus hex of 010AB.
        /// SendPaymentRequest turns this text back into bytes.
        /// </summary>
        public string BuildPaymentRequest(string szTnxCode, string szAmount, string sCustRef)
        {
            string hexRequestMessage = SharedUtilities.ConvertToHex(szTnxCode);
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
