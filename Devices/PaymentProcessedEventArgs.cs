/*
 * Carries the outcome of a processed payment from a device to subscribers of
 * DeviceCollection.OnPaymentProcessed: the amounts, card details, terminal and merchant
 * identifiers and authorisation data of one transaction. The constructor copies its sixteen
 * arguments into private fields unchanged and without validation. Every property exposes one field
 * through a plain getter and setter.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
    public class PaymentProcessedEventArgs : EventArgs
    {
        #region "Private Members"

        private Device m_Device;
        /// <summary>
        /// Amounts are decimal, so a value such as 12.50 keeps its exact base-10 digits. Nothing
        /// here checks their sign or relates them to one another.
        /// </summary>
        private decimal m_TransactionValue;
        private decimal m_CashbackValue;
        private decimal m_GratuityValue;
        /// <summary>
        /// Card dates are kept as the strings the device supplied, so no date format is enforced or
        /// parsed. Only TransactionDateTime is a DateTime.
        /// </summary>
        private string m_CardExpiryDate;
        private string m_CardIssueNumber;
        private string m_CardStartDate;
        /// <summary>
        /// Stored as given, so its Kind, and with it whether the time is local or UTC, is whatever
        /// the caller passed in.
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
        #endregion

        #region "Constructors"

        /// <summary>
        /// Arguments are positional, and several neighbours share a type, such as the three
        /// decimals after device or the four strings at the end. Swapping two of them compiles and
        /// silently mislabels data, so call sites must keep this order.
        /// </summary>
        public PaymentProcessedEventArgs(Device device, decimal transactionValue, decimal cashbackValue, decimal gratuityValue, string cardExpiryDate, string cardIssueNumber, string cardStartDate, DateTime transactionDateTime, string merchantNumber, string terminalId, string cardSchemeName, decimal cardFloorLimit, string eftSequenceNumber, string authorisationCode, string customerVerificationMethod, string captureMethod)
        {
            m_Device = device;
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
        }

        #endregion
        #region "Properties"

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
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

        #endregion
    }
}
