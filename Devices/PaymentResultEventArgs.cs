using System;

namespace Torrador.DeviceManager.Devices
{
    /// <summary>
    /// A token request the terminal refused, with the card details it gave back.
    /// </summary>
    public class TokenRefusedEventArgs : EventArgs
    {
        /// <summary>
        /// There are sixteen positional arguments, many of them adjacent strings. A swapped pair
        /// compiles but files card data under the wrong property.
        /// </summary>
        public TokenRefusedEventArgs(Device device, OciusTransactionResult result, string cardNumber, string cardExpiryDate, string cardIssueNumber, string cardStartDate, DateTime transactionDateTime, string merchantNumber, string terminalId, string cardSchemeName, decimal cardFloorLimit, string eftSequenceNumber, string authorisationCode, string customerVerificationMethod, string captureMethod, string errorString)
        {
            Device = device;
            OciusTransactionResult = result;
            CardNumber = cardNumber;
            CardExpiryDate = cardExpiryDate;
            CardIssueNumber = cardIssueNumber;
            CardStartDate = cardStartDate;
            // DateTime is a struct and cannot be null, so a missing time can only show up as
            // default(DateTime).
            TransactionDateTime = transactionDateTime;
            MerchantNumber = merchantNumber;
            TerminalId = terminalId;
            CardSchemeName = cardSchemeName;
            // This value is not nullable, so a missing floor limit and a limit of 0 look the same.
            CardFloorLimit = cardFloorLimit;
            EftSequenceNumber = eftSequenceNumber;
            AuthorisationCode = authorisationCode;
            CustomerVerificationMethod = customerVerificationMethod;
            CaptureMethod = captureMethod;
            ErrorString = errorString;
        }

        public Device Device { get; set; }
        public OciusTransactionResult OciusTransactionResult { get; set; }
        public string CardNumber { get; set; }
        public string CardExpiryDate { get; set; }
        public string CardIssueNumber { get; set; }
        public string CardStartDate { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public string MerchantNumber { get; set; }
        public string TerminalId { get; set; }
        public string CardSchemeName { get; set; }
        public decimal CardFloorLimit { get; set; }
        public string EftSequenceNumber { get; set; }
        public string AuthorisationCode { get; set; }
        public string CustomerVerificationMethod { get; set; }
        public string CaptureMethod { get; set; }
        public string ErrorString { get; set; }
    }

    /// <summary>
    /// A token was made but the transaction that carried it did not complete.
    /// </summary>
    public class TokenGeneratedPartiallyEventArgs : EventArgs
    {
        /// <summary>
        /// The transaction number and order id let the caller find the incomplete transaction that
        /// carried the token.
        /// </summary>
        public TokenGeneratedPartiallyEventArgs(Device device, string transactionNo, string orderId, string cardSchemeName, bool isCreditCard)
        {
            Device = device;
            TransactionNo = transactionNo;
            OrderId = orderId;
            CardSchemeName = cardSchemeName;
            IsCreditCard = isCreditCard;
        }

        public Device Device { get; set; }
        public string TransactionNo { get; set; }
        public string OrderId { get; set; }
        public string CardSchemeName { get; set; }
        public bool IsCreditCard { get; set; }
    }

    public class PaymentVoidProcessedEventArgs : EventArgs
    {
        /// <summary>
        /// Success and ErrorMessage are set independently; nothing here ties one to the other.
        /// </summary>
        public PaymentVoidProcessedEventArgs(Device device, string transactionNo, bool success, string orderId, string errorMessage)
        {
            Device = device;
            TransactionNo = transactionNo;
            Success = success;
            OrderId = orderId;
            ErrorMessage = errorMessage;
        }

        public Device Device { get; set; }
        public string TransactionNo { get; set; }
        public bool Success { get; set; }
        public string OrderId { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A step of a payment in progress; NoReturn says the payment can no longer be cancelled.
    /// </summary>
    public class PaymentProgressEventArgs : EventArgs
    {
        public PaymentProgressEventArgs(Device device, bool noReturn, string message)
        {
            Device = device;
            NoReturn = noReturn;
            Message = message;
        }

        public Device Device { get; set; }
        public bool NoReturn { get; set; }
        public string Message { get; set; }
    }

    public class CustomCommandCallBackEventArgs : EventArgs
    {
        /// <summary>
        /// IsError marks Message as an error text rather than a normal reply.
        /// </summary>
        public CustomCommandCallBackEventArgs(Device device, bool isError, string message)
        {
            Device = device;
            IsError = isError;
            Message = message;
        }

        public Device Device { get; set; }
        public bool IsError { get; set; }
        public string Message { get; set; }
    }
}
