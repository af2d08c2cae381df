/*
 * Carries payment data forwarded by DeviceCollection.OnSavePaymentData from devices that implement
 * IStoresPaymentData. Two constructors fill the auto-properties, and the longer one adds
 * TransactionType, IsRecovered, MerchantRef and TerminalId.
 */
using System;

namespace Torrador.DeviceManager.Devices
{

    /// <summary>
    /// Event for previous payment
    /// </summary>
    public class SavePaymentDataEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves TransactionType, MerchantRef and TerminalId null and IsRecovered false.
        /// </summary>
        public SavePaymentDataEventArgs(Device device, string contents, DateTime tranDate, string tranNo, string orderId, bool approved, decimal? total, string authCode)
        {
            Device = device;
            Contents = contents;
            // tranDate is stored in the property named DateTime.
            DateTime = tranDate;
            TranNo = tranNo;
            OrderId = orderId;
            Approved = approved;
            Total = total;
            AuthCode = authCode;
        }

        /// <summary>
        /// Takes the same first eight parameters in the same order as the shorter constructor, so a
        /// caller can switch between them by appending the four extra arguments.
        /// </summary>
        public SavePaymentDataEventArgs
        (
            Device device, 
            string contents, 
            DateTime tranDate, 
            string tranNo, 
            string orderId, 
            bool approved, 
            decimal? total, 
            string authCode, 
            string transactionType, 
            bool isRecovered, 
            string merchantRef,
            string terminalId
        )
        {
            Device = device;
            Contents = contents;
            DateTime = tranDate;
            TranNo = tranNo;
            OrderId = orderId;
            Approved = approved;
            Total = total;
            AuthCode = authCode;
            IsRecovered = isRecovered;
            TransactionType = transactionType;
            MerchantRef = merchantRef;
            TerminalId = terminalId;
        }

        public Device Device { get; set; }
        public DateTime DateTime { get; set; }
        public string TranNo { get; set; }
        public string OrderId { get; set; }
        public string Contents { get; set; }
        public bool Approved { get; set; }
        /// <summary>
        /// Nullable, so an absent total (null) stays distinct from a zero total.
        /// </summary>
        public decimal? Total { get; set; }
        public string AuthCode { get; set; }
        public string TransactionType { get; set; }
        public bool IsRecovered { get; set; }
        public string MerchantRef { get; set; }
        public string TerminalId { get; set; }
    }
}
