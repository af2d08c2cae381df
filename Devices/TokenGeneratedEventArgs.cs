/*
 * Carries the card, terminal and token details of one token-generation event from a payment device
 * to its subscribers. DeviceCollection forwards the same instance unchanged from the device to
 * every handler of its own OnTokenGenerated event. All values come in through the constructor, and
 * every property can still be reassigned afterwards. Handlers run one after another on this one
 * object, so a value changed by one handler is what every later handler reads.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
    /// <summary>
    /// Raised when a card token is produced. It carries the card number and terminal details
    /// alongside the token.
    /// </summary>
    public class TokenGeneratedEventArgs : EventArgs
    {
        #region "Private Members"

        /// <summary>
        /// Stored as passed and separate from the event sender. Nothing here checks that it is
        /// non-null or that it matches the device that raised the event.
        /// </summary>
        private Device m_Device;
        /// <summary>
        /// Holds the card number exactly as passed in; this class does no masking.
        /// </summary>
        private string m_CardNumber;
        /// <summary>
        /// The expiry, issue and start dates are plain strings kept exactly as given, with no
        /// parsing or validation. Their format therefore depends entirely on the caller.
        /// </summary>
        private string m_CardExpiryDate;
        private string m_CardIssueNumber;
        private string m_CardStartDate;
        /// <summary>
        /// Kept as passed, with no time-zone conversion, so its Kind is whatever the caller
        /// supplied.
        /// </summary>
        private DateTime m_TransactionDateTime;
        private string m_MerchantNumber;
        private string m_TerminalId;
        private string m_CardSchemeName;
        /// <summary>
        /// Unlike the card dates, the floor limit is a typed decimal, so any text from the device
        /// must be converted before this object is built.
        /// </summary>
        private decimal m_CardFloorLimit;
        private string m_EftSequenceNumber;
        private string m_AuthorisationCode;
        private string m_CustomerVerificationMethod;
        private string m_CaptureMethod;
        /// <summary>
        /// The token returned by the device, to be stored and used later in place of the card
        /// number.
        /// </summary>
        private string m_GeneratedToken;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Unlike the payment args, there is no transaction, cashback or gratuity value.
        /// </summary>
        public TokenGeneratedEventArgs(Device device, string cardNumber, string cardExpiryDate, string cardIssueNumber, string cardStartDate, DateTime transactionDateTime, string merchantNumber, string terminalId, string cardSchemeName, decimal cardFloorLimit, string eftSequenceNumber, string authorisationCode, string customerVerificationMethod, string captureMethod, string generatedToken)
        {
            // Each argument is copied straight into its field, with no null checks or trimming, so
            // a null argument becomes a null property value.
            m_Device = device;
            m_CardNumber = cardNumber;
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
            m_GeneratedToken = generatedToken;
        }

        #endregion
        #region "Properties"

        /// <summary>
        /// Every property has a public setter. Because handlers share one instance, an assignment
        /// made in one handler changes the value seen by every later handler and by the code that
        /// raised the event.
        /// </summary>
        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public string CardNumber
        {
            get { return m_CardNumber; }
            set { m_CardNumber = value; }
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
        /// Nothing enforces that a token is present. A null or empty token passed to the
        /// constructor reaches subscribers unchanged, so they must check it before storing it.
        /// </summary>
        public string GeneratedToken
        {
            get { return m_GeneratedToken; }
            set { m_GeneratedToken = value; }
        }

        #endregion
    }
}
