/*
 * Parses a fixed-width payment finalization response into typed fields and turns its one-digit
 * transaction status into a user message. FromString reads each field at a fixed offset: a
 * two-digit EPOS number at 0, the status at 2, an eight-digit amount at 3, the mode at 11, 55
 * characters of response data at 12 and a three-digit currency at 67. Everything from offset 70 on
 * becomes private data. The raw string is passed unchanged to the base constructor.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// 
    /// </summary>
    public class GlobalPaymentsUKResponseMessagePaymentFinalization : GlobalPaymentsUKResponseMessage
    {
        /// <summary>
        /// GetUserMessage reports any status without an entry here, such as 1, as "Unknown".
        /// </summary>
        private Dictionary<Int32, String> _statuses = new Dictionary<Int32, string>() 
        { 
            { 0, "Successful" } ,
            { 2, "Referral" } ,
            { 6, "Cancelled" } ,
            { 7, "Decline" } ,
            { 9, "Request Recieved" }
        };

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        public GlobalPaymentsUKResponseMessagePaymentFinalization(String message)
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
        public String OptionData { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String NonConcertData { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String GetUserMessage()
        {
            if (_statuses.ContainsKey(TransactionStatus))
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
                return GlobalPaymentsUKResponseMessageType.PaymentFinalization;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static GlobalPaymentsUKResponseMessagePaymentFinalization FromString(string data)
        {
            Int32 index = 0;

            GlobalPaymentsUKResponseMessagePaymentFinalization message = new GlobalPaymentsUKResponseMessagePaymentFinalization(data);

            // Input shorter than 70 characters makes a Substring call throw
            // ArgumentOutOfRangeException, and a non-numeric numeric field makes Convert throw
            // FormatException. In both cases no partly filled message is returned.
            message.EPosNumber = Convert.ToInt32(data.Substring(index, 2));
            index = index + 2;

            message.TransactionStatus = Convert.ToInt32(data.Substring(index, 1));
            index = index + 1;

            // The amount arrives in hundredths, so "00001250" becomes 12.50.
            message.Amount = Convert.ToDecimal(data.Substring(index, 8)) / 100;
            index = index + 8;

            message.Mode = Convert.ToInt32(data.Substring(index, 1));
            index = index + 1;

            // Response data is taken as a raw 55-character slice, with any padding kept.
            message.ResponseData = data.Substring(index, 55);
            index = index + 55;

            message.Currency = Convert.ToInt32(data.Substring(index, 3));
            index = index + 3;

            // This parser does not fill OptionData or NonConcertData, so they stay null.
            message.PrivateData = data.Substring(index);

            return message;
        }

    }
}
