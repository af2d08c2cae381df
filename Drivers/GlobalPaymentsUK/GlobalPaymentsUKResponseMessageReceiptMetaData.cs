/*
 * Holds the card and transaction details read from receipt lines. It also holds two flags: whether
 * the card holder copy is printed by default, and whether a signature must be checked. Every
 * string starts empty rather than null, so a receipt that lacks a matching line still leaves a
 * usable value.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// 
    /// </summary>
    public class GlobalPaymentsUKResponseMessageReceiptMetaData
    {
        /// <summary>
        /// 
        /// </summary>
        public GlobalPaymentsUKResponseMessageReceiptMetaData()
        {
            // The two Boolean flags are not set here and start false. FormatReceipt sets
            // PrintCardHolderReceiptByDefault to true on each instance it creates, and it sets
            // RequiresSignatureVerification only when a CVM RESULT line reads SIGNATURE VERIFIED.
            this.MerchantId = "";
            this.TerminalId = "";
            this.Pan = "";
            this.ExpiryDate = "";
            this.TransactionType = "";
            this.TransactionNumber = "";
            this.IssuerName = "";
            this.AuthorizationCode = "";
            this.VerificationMethod = "";
            this.CaptureMethod = "";
        }
        /// <summary>
        /// 
        /// </summary>
        public Boolean RequiresSignatureVerification { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Boolean PrintCardHolderReceiptByDefault { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String MerchantId { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String TerminalId { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String Pan { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String ExpiryDate { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String TransactionType { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String TransactionNumber { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String IssuerName { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String AuthorizationCode { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String VerificationMethod { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String CaptureMethod { get; set; }
    }
}
