using System;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// One message from the Ocius PAYware server, raised by OciusPaywareCommunicator for the status
    /// channel (OnStatusMessageRecieved: a terminal status, TRecord is null) and for the transaction
    /// channel (OnTxnMessageRecieved: a driver-raised code from 600 upward, or TransactionCancelled /
    /// ConfirmAuthCode, with the parsed reply record in TRecord). The wire formats are described at
    /// the top of OciusPaywareCommunicator.cs.
    /// </summary>
    public class OciusPaywareStatusMessageArgs : EventArgs
    {
        public StatusCodes StatusCode { get; set; }

        /// <summary>Text describing the status; never null.</summary>
        public string StatusDescription { get; set; } = string.Empty;

        /// <summary>Text the terminal shows (or the server's message for a reply); never null.</summary>
        public string ScreenMessage { get; set; } = string.Empty;

        /// <summary>Extra text for the prompt, or the report text of a report reply; never null.</summary>
        public string Parameters { get; set; } = string.Empty;

        /// <summary>The parsed reply record; null for status-channel messages.</summary>
        public TRecordResponse TRecord { get; set; }
    }

    /// <summary>
    /// A transaction-channel reply record, parsed by OciusPaywareCommunicator. Field numbers refer to
    /// the reply layout in OciusPaywareCommunicator.cs. All strings are never null.
    /// </summary>
    public class TRecordResponse
    {
        /// <summary>Field 1. Zero and positive values are outcomes, negative values errors.</summary>
        public TxnResponseCodes Result { get; set; }

        /// <summary>Field 2. "0" means more reply records follow; anything else ends the request.</summary>
        public string TerminateLoop { get; set; } = "1";

        /// <summary>Field 6, masked card number.</summary>
        public string PAN { get; set; } = string.Empty;

        /// <summary>Field 7, MMYY.</summary>
        public string ExpiryDate { get; set; } = string.Empty;

        /// <summary>Field 12.</summary>
        public string TerminalID { get; set; } = string.Empty;

        /// <summary>Field 13.</summary>
        public string SchemeName { get; set; } = string.Empty;

        /// <summary>Field 15.</summary>
        public string TransactionID { get; set; } = string.Empty;

        /// <summary>Field 16.</summary>
        public string AuthCode { get; set; } = string.Empty;

        /// <summary>Field 18.</summary>
        public string CustomerVerificationMethod { get; set; } = string.Empty;

        /// <summary>Field 19.</summary>
        public string CaptureMethod { get; set; } = string.Empty;

        /// <summary>Field 21: "0" unknown, "1" not checked, "2" matched, "4" not matched.</summary>
        public string AVSHouseNumberResult { get; set; } = string.Empty;

        /// <summary>Field 22, same values as AVSHouseNumberResult.</summary>
        public string AVSPostCodeResult { get; set; } = string.Empty;

        /// <summary>Field 23, same values as AVSHouseNumberResult.</summary>
        public string CSCResult { get; set; } = string.Empty;

        /// <summary>Field 28, the account-on-file token of a registration.</summary>
        public string TokenID { get; set; } = string.Empty;
    }

    /// <summary>
    /// Answers to terminal prompts, sent by OciusPaywareCommunicator.ContinueTxn as
    /// "CONT,&lt;value&gt;,&lt;parameter&gt;". The numbers are the wire values, shared with
    /// stubs/ocius_payware_server.py.
    /// </summary>
    public enum OciusContinueActionIDs : int
    {
        ContinueTransaction = 1,
        ConfirmSignature = 2,
        RejectSignature = 3,
        /// <summary>The parameter carries the authorisation code given by the referral centre.</summary>
        VoiceReferalAuthorised = 4,
        VoiceReferalRejected = 5,
        ConfirmAuthCode = 6,
        RejectAuthCode = 7,
        CancelTransaction = 8,
        CasbackNotRequired = 9,
        AcceptCustomerReceipt = 10,
        RejectCustomerReceipt = 11,
        ReprintReceipt = 12,
        AccountOnFileRegNotRequired = 13,
        ReconnectToServer = 14,
        /// <summary>The parameter carries the manager PIN.</summary>
        ReplaceAccount = 15,
        CancelReplaceAccount = 16
    }

    /// <summary>
    /// Outcome of one pinpad dialog (frmOciusPaywarePinpad), read by DriverOciusPayware.
    /// </summary>
    public class OciusPaywareTransactionResult
    {
        public decimal Amount { get; set; }
        public string TorradorReference { get; set; }
        public bool Refund { get; set; }
        public bool CardHolderNotPresent { get; set; }
        public bool RegisterOnly { get; set; }
        public string ErrorMessage { get; set; }
        public string TransactionType { get; set; }
        public bool IsCancelled { get; set; }
        public bool SuccessfullPayment { get; set; }
        public string TerminalId { get; set; }
        public string TokenId { get; set; }
        public string Pan { get; set; }
        public string ExpiryDate { get; set; }
        public int ResponseCode { get; set; }
        public string TransactionNumber { get; set; }
        public string IssuerName { get; set; }
        public string AuthorizationCode { get; set; }
        public string VerificationMethod { get; set; }
        public string CaptureMethod { get; set; }
    }

    /// <summary>The status connection failed or was closed by the server.</summary>
    public class OciusPaywareStatusSocketErrorEventArgs : EventArgs
    {
        public OciusPaywareStatusSocketErrorEventArgs(string message)
        {
            Message = message ?? string.Empty;
        }

        public string Message { get; private set; }
    }

    /// <summary>A transaction request could not be sent or its connection ended without a result.</summary>
    public class OciusPaywareTxnSocketErrorEventArgs : EventArgs
    {
        public OciusPaywareTxnSocketErrorEventArgs(string message)
        {
            Message = message ?? string.Empty;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// What DriverOcius keeps of the payment in progress, for the payment data it saves with the
    /// result.
    /// </summary>
    public class CurrentPaymentModel
    {
        public bool IsRefund { get; set; }
        public string MerchantReference { get; set; }
    }
}
