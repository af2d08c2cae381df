namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// 
    /// </summary>
    public class GlobalPaymentsUKReversalRequest : GlobalPaymentsUKPaymentRequest
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="tranNo"></param>
        /// <param name="terminalId"></param>
        public GlobalPaymentsUKReversalRequest(String tranNo, Int32 terminalId)
        {
            // The reversal is carried as a payment request whose private data is "REV" followed by
            // the transaction number to reverse, zero-padded on the left to 7 digits.
            this.EPosNumber = terminalId;
            this.PrivateData = "REV" + tranNo.PadLeft(7, '0');
        }
    }
}
