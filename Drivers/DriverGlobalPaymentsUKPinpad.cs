using System;
using System.Linq;
using System.Threading;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.GlobalPaymentsUK;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Global Payments UK pinpad. The pinpad connects in to the host started by DeviceInitialize;
    /// a payment runs in frmGlobalPaymentsUKPinpad, a void is a reversal of the transaction number,
    /// receipts go to the first receipt printer of the device collection, and the reports screen
    /// is the extra configuration.
    /// </summary>
    public class DriverGlobalPaymentsUKPinpad : GlobalPaymentsUKPinpad, IDriver, IHasExtraConfig, ISupportsNotifyMessage
    {
        private GlobalPaymentsUKServiceHost _host;
        private readonly GlobalPaymentsUKLoginInfo _loginInfo = new GlobalPaymentsUKLoginInfo();
        private frmGlobalPaymentsUKPinpad _frmPinpad;

        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event PaymentVoidProcessedHandler OnPaymentVoidProcessed;
        public override event SavePaymentDataHandler OnSavePaymentData;
        public event NotifyUserMessageHandler OnNotifyMessage;

        public string ExtraConfigLabel { get { return "Configure"; } }

        public override string ToFriendlyName()
        {
            return "Global Payments UK Pinpad";
        }

        public override string GetDeviceDetails()
        {
            return $"Global Payments UK Pinpad, listening on port {IpPort}";
        }

        public override string GetDeviceDescription()
        {
            return IpPort.ToString();
        }

        /// <summary>
        /// Starts listening for the pinpad. A host that cannot start is logged and thrown on, so
        /// the program reports the device as not started.
        /// </summary>
        public void DeviceInitialize()
        {
            _host = new GlobalPaymentsUKServiceHost(Logfile, IpPort);
            try
            {
                _host.Start();
            }
            catch (GlobalsPaymentsUKHostInitException ex)
            {
                AddLog("DeviceInitialize: " + ex.Message);
                throw;
            }
        }

        public void DeviceTerminate()
        {
            if (_host != null)
            {
                _host.Close();
            }
        }

        /// <summary>
        /// The pinpad has no login of its own: userId is this till's EPOS number (0-99), sent in
        /// every request. Password and options are not used.
        /// </summary>
        public override void Login(string userId, string password, string options)
        {
            if (!int.TryParse(userId, out int eposNumber) || eposNumber < 0 || eposNumber > 99)
            {
                RaisePaymentErrorEvent("The EPOS number must be a number from 0 to 99: " + userId);
                return;
            }

            _loginInfo.EPosNumber = eposNumber;
            AddLog("Login: EPOS number " + eposNumber);
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount,
            bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority,
            bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting,
            string accountId, PinpadCardType cardType)
        {
            AddLog("RequestPayment " + merchantReference + " " + amount + (refund ? " refund" : ""));
            string busy = ValidatePinpadRequest();
            if (busy.ContainsData())
            {
                RaisePaymentErrorEvent(busy);
                return;
            }

            GlobalPaymentsUKPaymentMetaData result;
            string error;
            _frmPinpad = new frmGlobalPaymentsUKPinpad();
            try
            {
                _frmPinpad.Initialize(_host, _loginInfo, amount, refund, merchantReference, cardholderNotPresent);
                _frmPinpad.OnReceiptReady += Pinpad_OnReceiptReady;
                _frmPinpad.ShowDialog();
                result = _frmPinpad.PaymentMetaData;
                error = _frmPinpad.ErrorMessage;
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ex.StackTrace);
                RaisePaymentErrorEvent(ex.Message);
                return;
            }
            finally
            {
                _frmPinpad.OnReceiptReady -= Pinpad_OnReceiptReady;
                _frmPinpad.Dispose();
                _frmPinpad = null;
            }

            HandlePaymentResult(result, error);
        }

        /// <summary>
        /// Voids a payment by reversing its transaction number (TRANNO of its saved payment data).
        /// The outcome arrives from the pinpad and is raised on the calling thread.
        /// </summary>
        public override void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
        {
            AddLog("RequestPaymentVoid " + orderId + " " + transactionNumber);
            string busy = ValidatePinpadRequest();
            if (busy.ContainsData())
            {
                RaisePaymentVoidProcessedEvent(transactionNumber, false, orderId, busy);
                return;
            }

            SynchronizationContext caller = SynchronizationContext.Current;
            MessageRecievedHandler onReply = null;
            onReply = (sender, args) =>
            {
                if (!(GlobalPaymentsUKResponseMessage.FromString(args.RawMessage) is GlobalPaymentsUKResponseMessagePaymentReversal reversal)
                    || reversal.MessageType != GlobalPaymentsUKResponseMessageType.Reversal)
                {
                    return;
                }

                _host.MessageRecieved -= onReply;
                bool success = reversal.TransactionStatus == 0;
                SendOrPostCallback raise = state => RaisePaymentVoidProcessedEvent(transactionNumber, success, orderId, success ? "" : reversal.GetUserMessage());
                if (caller != null)
                {
                    caller.Post(raise, null);
                }
                else
                {
                    raise(null);
                }
            };

            _host.MessageRecieved += onReply;
            try
            {
                _host.SendMessage(new GlobalPaymentsUKReversalRequest(transactionNumber, _loginInfo.EPosNumber).GetString());
            }
            catch (Exception ex)
            {
                _host.MessageRecieved -= onReply;
                RaisePaymentVoidProcessedEvent(transactionNumber, false, orderId, ex.Message);
            }
        }

        /// <summary>
        /// Prints saved payment data (the cardholder receipt kept with the payment) again.
        /// </summary>
        public override void RequestPrintPaymentData(string content)
        {
            PrintReceipt(content);
        }

        /// <summary>
        /// The reports screen (Z/X balance, banking, end of day, report); its receipts go to the
        /// receipt printer.
        /// </summary>
        public void ExtraConfigure()
        {
            if (_host == null || !_host.IsClientConnected())
            {
                DisplayMessageToUser("The pinpad is not connected.");
                return;
            }

            // Without a receipt printer the report receipts are dropped: the base printer prints
            // nothing.
            using (var form = new frmGlobalPaymensUKConfiguration { Host = _host, LoginInfo = _loginInfo, Printer = GetReceiptPrinter() ?? new ReceiptPrinter() })
            {
                form.ShowDialog();
            }
        }

        #region Private

        /// <summary>
        /// Empty when a request can go to the pinpad, otherwise why not.
        /// </summary>
        private string ValidatePinpadRequest()
        {
            if (_host == null || !_host.IsClientConnected())
            {
                return "The pinpad is not connected.";
            }
            if (_frmPinpad != null)
            {
                return "A payment is already in progress.";
            }
            return "";
        }

        /// <summary>
        /// Connection errors end the request as an error and a cancel on the pinpad as a cancel;
        /// otherwise the payment data is saved and the payment is processed when collected (and,
        /// for a signature, confirmed), else refused.
        /// </summary>
        private void HandlePaymentResult(GlobalPaymentsUKPaymentMetaData result, string error)
        {
            if (error.ContainsData() || result.FinalizationResponse == null)
            {
                RaisePaymentErrorEvent(error.ContainsData() ? error : "No result from the pinpad.");
                return;
            }

            if (result.IsCancelled)
            {
                RaisePaymentCancelledEvent(result.FinalizationResponse.GetUserMessage());
                return;
            }

            bool collected = result.PaymentCollectedSuccessfully();
            var metaData = result.Receipt != null ? result.Receipt.MetaData : new GlobalPaymentsUKResponseMessageReceiptMetaData();
            DateTime tranDate = DateTime.Now;

            OnSavePaymentData?.Invoke(this, new SavePaymentDataEventArgs(this, result.Receipt != null ? result.Receipt.CardHolderReceipt : "", tranDate,
                metaData.TransactionNumber, result.MerchantReference, collected, result.AmountRequested, metaData.AuthorizationCode,
                result.Refund ? "REFUND" : "PURCHASE", false, result.MerchantReference, metaData.TerminalId));

            if (collected)
            {
                OnPaymentProcessed?.Invoke(this, new PaymentProcessedEventArgs(this, result.AmountRequested, 0, 0, metaData.ExpiryDate, "", "", tranDate,
                    metaData.MerchantId, metaData.TerminalId, metaData.IssuerName, 0, metaData.TransactionNumber, metaData.AuthorizationCode,
                    metaData.VerificationMethod, metaData.CaptureMethod));
                AddLog(">> Raised Payment Processed Event");
            }
            else
            {
                OnPaymentRefused?.Invoke(this, new PaymentRefusedEventArgs(this, OciusTransactionResult.CardholderRefused, result.AmountRequested, 0, 0,
                    metaData.ExpiryDate, "", "", tranDate, metaData.MerchantId, metaData.TerminalId, metaData.IssuerName, 0, metaData.TransactionNumber,
                    metaData.AuthorizationCode, metaData.VerificationMethod, metaData.CaptureMethod, result.GetDeclineMessage()));
                AddLog(">> Raised Payment Refused Event: " + result.GetDeclineMessage());
            }
        }

        /// <summary>
        /// Raised by the form on the host's thread; printed on the form's thread, before the form
        /// goes on (the merchant copy is needed for the signature check).
        /// </summary>
        private void Pinpad_OnReceiptReady(object sender, GlobalPaymentsUKReceiptReadyEventArgs args)
        {
            var form = (frmGlobalPaymentsUKPinpad)sender;
            form.InvokeIfRequired(form, () => PrintReceipt(args.Receipt));
        }

        private void PrintReceipt(string receipt)
        {
            var printer = GetReceiptPrinter();
            if (printer == null)
            {
                AddLog("No receipt printer, receipt not printed: " + receipt);
                return;
            }
            printer.PrintText(receipt);
        }

        private ReceiptPrinter GetReceiptPrinter()
        {
            return DeviceCollection == null ? null : DeviceCollection.OfType<ReceiptPrinter>().FirstOrDefault();
        }

        private void RaisePaymentErrorEvent(string message)
        {
            OnPaymentError?.Invoke(this, new PaymentErrorEventArgs(this, message));
            AddLog(">> Raised Payment Error Event: " + message);
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            OnPaymentCancelled?.Invoke(this, new PaymentCancelledEventArgs(this, message));
            AddLog(">> Raised Payment Cancelled Event: " + message);
        }

        private void RaisePaymentVoidProcessedEvent(string transactionNumber, bool success, string orderId, string errorMessage)
        {
            OnPaymentVoidProcessed?.Invoke(this, new PaymentVoidProcessedEventArgs(this, transactionNumber, success, orderId, errorMessage));
            AddLog(">> Raised Payment Void Processed Event: " + transactionNumber + " " + success + " " + errorMessage);
        }

        private void DisplayMessageToUser(string message)
        {
            OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs("GlobalPaymentsUK", message));
            AddLog(message);
        }

        /// <summary>
        /// An empty Logfile turns logging off.
        /// </summary>
        private void AddLog(string message)
        {
            if (Logfile.ContainsData())
            {
                Shared.SharedUtilities.AddToLogFile(Logfile, message);
            }
        }

        #endregion
    }
}
