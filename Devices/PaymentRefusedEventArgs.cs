/*
 * Carries a refused payment from a device to subscribers of DeviceCollection.OnPaymentRefused. It
 * holds the same amount, card, terminal and authorisation fields, in the same order, as
 * PaymentProcessedEventArgs, plus an OciusTransactionResult value after the device and an
 * ErrorString at the end. The constructor copies all eighteen arguments without validation, and
 * each property reads and writes one field.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
    public class PaymentRefusedEventArgs : EventArgs
    {
        #region "Private Members"

        private Device m_Device;
        /// <summary>
        /// Stored as passed; nothing here checks it against ErrorString or the other fields.
        /// </summary>
        private OciusTransactionResult m_OciusTransactionResult;
        /// <summary>
        /// Decimal amounts with no sign or range check. A refusal carries them exactly as the
        /// device supplied them.
        /// </summary>
        private decimal m_TransactionValue;
        private decimal m_CashbackValue;
        private decimal m_GratuityValue;
        /// <summary>
        /// Card dates stay strings, so no format is enforced or parsed here.
        /// </summary>
        private string m_CardExpiryDate;
        private string m_CardIssueNumber;
        private string m_CardStartDate;
        /// <summary>
        /// The DateTime keeps whatever Kind the caller gave it.
        /// </summary>
        private DateTime m_TransactionDateTime;
        private string m_MerchantNumber;
        private string m_TerminalId;
        private string m_CardSchemeName;
        private decimal m_CardFloorLimit;
        private string m_EftSequenceNumber;
        private string m_AuthorisationCode;
        private string m_CustomerVerificationMethod;
        private string m_CaptureMethod;
        /// <summary>
        /// Set only by the constructor's last argument or by the setter, and null is stored as is.
        /// </summary>
        private string m_ErrorString;

        #endregion

        #region "Constructors"

        /// <summary>
        /// The parameter named result fills OciusTransactionResult. To turn a
        /// PaymentProcessedEventArgs call into this one, insert that value second and an error
        /// string last. Runs of same-typed neighbours, such as the three decimals or the five
        /// strings at the end, let swapped arguments compile silently.
        /// </summary>
        public PaymentRefusedEventArgs(Device device, OciusTransactionResult result, decimal transactionValue, decimal cashbackValue, decimal gratuityValue, string cardExpiryDate, string cardIssueNumber, string cardStartDate, DateTime transactionDateTime, string merchantNumber, string terminalId, string cardSchemeName, decimal cardFloorLimit, string eftSequenceNumber, string authorisationCode, string customerVerificationMethod, string captureMethod, string errorString)
        {
            m_Device = device;
            m_OciusTransactionResult = result;
            m_TransactionValue = transactionValue;
            m_CashbackValue = cashbackValue;
            m_GratuityValue = gratuityValue;
            m_CardExpiryDate = cardExpiryDate;
            m_CardIssueNumber = cardIssueNumber;
            m_CardStartDate = cardStartDate;
            m_TransactionDateTime = transactionDateTime;
            m_MerchantNumber = merchantNumber;
            m_TerminalId = terminalId;
            m_CardSchemeName = cardSchemeName;
            m_CardFloorLimit = cardFloorLimit;
            m_EftSequenceNumber = eftSequenceNumber;
            m_AuthorisationCode = authorisationCode;
            m_CustomerVerificationMethod = customerVerificationMethod;
            m_CaptureMethod = captureMethod;
            m_ErrorString = errorString;
        }

        #endregion
        #region "Properties"

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public OciusTransactionResult OciusTransactionResult
        {
            get { return m_OciusTransactionResult; }
            set { m_OciusTransactionResult = value; }
        }

        public decimal TransactionValue
        {
            get { return m_TransactionValue; }
            set { m_TransactionValue = value; }
        }

        public decimal CashbackValue
        {
            get { return m_CashbackValue; }
            set { m_CashbackValue = value; }
        }

        public decimal GratuityValue
        {
            get { return m_GratuityValue; }
            set { m_GratuityValue = value; }
        }

        public string CardExpiryDate
        {
            get { return m_CardExpiryDate; }
            set { m_CardExpiryDate = value; }
        }

        public string CardIssueNumber
        {
            get { return m_CardIssueNumber; }
            set { m_CardIssueNumber = value; }
        }

        public string CardStartDate
        {
            get { return m_CardStartDate; }
            set { m_CardStartDate = value; }
        }

        public DateTime TransactionDateTime
        {
            get { return m_TransactionDateTime; }
            set { m_TransactionDateTime = value; }
        }

        public string MerchantNumber
        {
            get { return m_MerchantNumber; }
            set { m_MerchantNumber = value; }
        }

        public string TerminalId
        {
            get { return m_TerminalId; }
            set { m_TerminalId = value; }
        }

        public string CardSchemeName
        {
            get { return m_CardSchemeName; }
            set { m_CardSchemeName = value; }
        }

        public decimal CardFloorLimit
        {
            get { return m_CardFloorLimit; }
            set { m_CardFloorLimit = value; }
        }

        public string EftSequenceNumber
        {
            get { return m_EftSequenceNumber; }
            set { m_EftSequenceNumber = value; }
        }

        public string AuthorisationCode
        {
            get { return m_AuthorisationCode; }
            set { m_AuthorisationCode = value; }
        }

        public string CustomerVerificationMethod
        {
            get { return m_CustomerVerificationMethod; }
            set { m_CustomerVerificationMethod = value; }
        }

        public string CaptureMethod
        {
            get { return m_CaptureMethod; }
            set { m_CaptureMethod = value; }
        }

        /// <summary>
        /// Apart from OciusTransactionResult, this is the only field with no counterpart in
        /// PaymentProcessedEventArgs, so code handling both events can share the rest.
        /// </summary>
        public string ErrorString
        {
            get { return m_ErrorString; }
            set { m_ErrorString = value; }
        }

        #endregion
    }
}
