/*
 * Parses a fixed-width payment reversal response using the same layout as the finalization
 * response: EPOS number, status, amount in hundredths, mode, 55 characters of response data,
 * currency, then trailing private data. The raw text goes to the base constructor. GetUserMessage
 * turns the status into text from a two-entry table, and it is virtual so a derived type can
 * change the wording.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// 
    /// </summary>
    public class GlobalPaymentsUKResponseMessagePaymentReversal : GlobalPaymentsUKResponseMessage
    {
        /// <summary>
        /// Only 0 and 7 are known here, so any other status yields "Unknown", including codes the
        /// finalization table names.
        /// </summary>
        private Dictionary<Int32, String> _statuses = new Dictionary<Int32, string>() 
        { 
            { 0, "Successful" } ,
            { 7, "Failed to Reverse" }
        };

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        public GlobalPaymentsUKResponseMessagePaymentReversal(String message)
            : base(message)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        public Int32 EPosNumber { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Int32 TransactionStatus { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Decimal Amount { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Int32 Mode { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String ResponseData { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Int32 Currency { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String PrivateData { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public virtual String GetUserMessage()
        {
            if(_statuses.ContainsKey(TransactionStatus))
            {
                return _statuses[TransactionStatus];
            }
            else
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override GlobalPaymentsUKResponseMessageType MessageType
        {
            get
            {
                return GlobalPaymentsUKResponseMessageType.Reversal;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static GlobalPaymentsUKResponseMessagePaymentReversal FromString(string data)
        {
            Int32 index = 0;

            GlobalPaymentsUKResponseMessagePaymentReversal message = new GlobalPaymentsUKResponseMessagePaymentReversal(data);

            // The fields start at offsets 0, 2, 3, 11, 12 and 67, so the string needs at least 70
            // characters. A shorter string, or a numeric field that is not numeric, throws from
            // Substring or Convert.
            message.EPosNumber = Convert.ToInt32(data.Substring(index, 2));
            index = index + 2;

            message.TransactionStatus = Convert.ToInt32(data.Substring(index, 1));
            index = index + 1;

            // Dividing by 100 turns the eight-digit count of hundredths into currency units, so
            // "00000999" becomes 9.99.
            message.Amount = Convert.ToDecimal(data.Substring(index, 8)) / 100;
            index = index + 8;

            message.Mode = Convert.ToInt32(data.Substring(index, 1));
            index = index + 1;

            message.ResponseData = data.Substring(index, 55);
            index = index + 55;

            message.Currency = Convert.ToInt32(data.Substring(index,3));
            index = index + 3;

            // Everything after offset 70 is kept whole as private data, and it may be empty.
            message.PrivateData = data.Substring(index);

            return message;
        }
    }
}
