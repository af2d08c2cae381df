/*
 * Adapts a payment terminal reached over TCP to the device manager's driver interfaces.
 * DeviceInitialize builds one communicator from the configured IP address and two ports. Each
 * login, payment, token and custom-command request then runs through that communicator inside a
 * modal form. ValidatePinpadRequest is checked first and refuses work while either socket is
 * connected or while any of the three form fields is set, so only one modal operation runs at a
 * time. Results from the pinpad form become events in handleTransactionResponse, and AddLog
 * appends diagnostics to the configured log file.
 */
using System;
using System.Net;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;
using System.IO;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverOciusPayware : OciusPayware, IDriver, IHasExtraConfig, ISupportsNotifyMessage
    {
        /// <summary>
        /// Shared by every form and by Logout and ConnectStatus. It stays null until
        /// DeviceInitialize runs, and ValidatePinpadRequest dereferences it, so initialization must
        /// come first.
        /// </summary>
        private OciusPaywareCommunicator _ociusCommunicator;
        /// <summary>
        /// Each of these three form fields is non-null only from just before its ShowDialog until
        /// its finally block. IsAnyUserFormDisplayed reads them as busy flags, so clearing them in
        /// finally is what lets the next request through.
        /// </summary>
        private frmOciusPaywarePinpad _frmOciusPaywarePinpad;
        private frmOciusPaywareReports _frmOciusPaywareReports;
        private frmOciusPaywareLogin _frmOciusLogin;

        private string _userId;
        private string _password;
        public string ExtraConfigLabel { get { return "Configure"; } }

        //Events
        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event TokenGeneratedHandler OnTokenGenerated;
        public override event TokenRefusedHandler OnTokenRefused;
        public override event CustomCommandCallBackHandler OnCustomCommandCallBack;
        /// <summary>
        /// Not an override; it comes from ISupportsNotifyMessage and is raised only through
        /// DisplayMessageToUser.
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;
        public override event SavePaymentDataHandler OnSavePaymentData;


        public DriverOciusPayware()
        {

        }
        #region Public Methods

        public override string ToFriendlyName()
        {
            return "OciusPayware";
        }

        public override string GetDeviceDetails()
        {
            return string.Format("OciusPayware {0}:{1}", IpAddress, TxnPort);
        }

        public override string GetDeviceDescription() { return IpAddress; }

        public void DeviceInitialize()
        {
            // IPAddress.Parse accepts only a literal address, not a host name, and throws
            // FormatException otherwise. Both endpoints share the address and differ only by port.
            IPEndPoint txnHost = new IPEndPoint(IPAddress.Parse(IpAddress), TxnPort);
            IPEndPoint statusHost = new IPEndPoint(IPAddress.Parse(IpAddress), StatusPort);
            _ociusCommunicator = new OciusPaywareCommunicator(txnHost, statusHost,Logfile);            
        }

        public void DeviceTerminate()
        {
            // Terminating before initializing is a no-op rather than a NullReferenceException.
            if (_ociusCommunicator != null)
            {
                _ociusCommunicator.CloseCtrl();
            }            
        }

        /// <summary>
        /// When the terminal is busy, this raises a payment error, not a cancellation. A failed
        /// login reports the form's own ErrorMessage. The finally block cleans up and clears the
        /// form field even when an exception escapes, so the driver is not left looking busy.
        /// </summary>
        public override void Login(string userId, string password, string options) //options not supported
        {
            string msg = ValidatePinpadRequest();
            if (msg.ContainsData())
            {
                RaisePaymentErrorEvent(msg);
                return;
            }

            _userId = userId;
            _password = password;
            _frmOciusLogin = new frmOciusPaywareLogin();
            try
            {
                _frmOciusLogin.TopMost = true;
                _frmOciusLogin.Initialize(_ociusCommunicator, userId, password);
                _frmOciusLogin.ShowDialog();
                if (!_frmOciusLogin.LoginSucess)
                {
                    RaisePaymentErrorEvent(_frmOciusLogin.ErrorMessage);
                }  

            }
            catch (System.Exception ex)
            {                
                AddLog(ex.Message + ex.StackTrace);
                RaisePaymentErrorEvent(ex.Message);
            }
            finally
            {                
                _frmOciusLogin.Cleanup();
                _frmOciusLogin.Dispose();
                _frmOciusLogin = null;
            }
        }

        public override void Logout()
        {
            // Goes straight to the communicator with no busy check, so it runs even while a form
            // is open.
            _ociusCommunicator.Logout();
        }

        public override void CancelPayment()
        {
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund)
        {
            // Every flag defaults to false and the account id to empty, so a plain payment never
            // registers the card.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false,
                            false, false, false, false, string.Empty, RegisterAccountOnFileRequest.NoRegister);
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount,
                                            bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly,
                                            bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice,
                                            bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            // The cardType argument is not forwarded, and NoRegister is always used.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline, forceOnline, cardholderNotPresent,
                            authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce,
                            cnpBetting, accountId, RegisterAccountOnFileRequest.NoRegister);
        }

        /// <summary>
        /// Of these arguments, only amount, refund, merchantReference, cardholderNotPresent, the
        /// register-only choice and the driver's Timeout reach the pinpad form. A busy terminal is
        /// reported here as a cancellation rather than an error.
        /// </summary>
        public void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount,
                                    bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly,
                                    bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice,
                                    bool electronicCommerce, bool cnpBetting, string accountId, RegisterAccountOnFileRequest registerAccountOnFile)
        {
            AddLog("RequestPayment");
            string msg = ValidatePinpadRequest();
            if (msg.ContainsData())
            {
                RaisePaymentCancelledEvent(msg);
                return;
            }

            // Zero or negative amounts are refused unless the call is a card registration. So 0.00
            // with NoRegister is cancelled, while 0.00 with RegisterWithoutPayment goes on to the
            // pinpad.
            if (amount <= 0 && registerAccountOnFile != RegisterAccountOnFileRequest.RegisterWithoutPayment)
            {
                RaisePaymentCancelledEvent("Please enter an amount greater than zero.");
                return;
            }
            _frmOciusPaywarePinpad = new frmOciusPaywarePinpad();
            try
            {
                bool registerOnlyRequest = registerAccountOnFile == RegisterAccountOnFileRequest.RegisterWithoutPayment;
                _frmOciusPaywarePinpad.TopMost = true;
                _frmOciusPaywarePinpad.Initialize(_ociusCommunicator, amount, refund, merchantReference, cardholderNotPresent, registerOnlyRequest,Timeout);
                _frmOciusPaywarePinpad.ShowDialog();
                // Runs only after the modal dialog closes, using whatever result and error text
                // the form left behind.
                handleTransactionResponse(_frmOciusPaywarePinpad.Result, _frmOciusPaywarePinpad.ErrorMessage);                
            }
            catch (System.Exception ex)
            {
                AddLog(ex.Message + ex.StackTrace);
                // Unlike Login, the error event here carries the stack trace as well as the
                // message.
                RaisePaymentErrorEvent(ex.Message + ex.StackTrace);
            }
            finally
            {                
                _frmOciusPaywarePinpad.Cleanup();
                _frmOciusPaywarePinpad.Dispose();
                _frmOciusPaywarePinpad = null;
            }
        }


        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            // A token request is a zero-value payment flagged RegisterWithoutPayment, which passes
            // the amount check above. customerNotPresent maps to cardholderNotPresent, and
            // merchantAccountNumber and accountId go no further than the form's inputs.
            RequestPayment(merchantAccountNumber, merchantReference, 0.00M, 0.00M, false, false, false, customerNotPresent,
                            false, false, false, false, false, false, false, accountId, RegisterAccountOnFileRequest.RegisterWithoutPayment);
        }

        public void AddLog(string message)
        {
            // An empty Logfile disables logging. Any failure while opening or writing the file,
            // including a null path, is swallowed by the empty catch, so logging can never abort a
            // transaction.
            if (Logfile == string.Empty) return;
            try
            {
                StreamWriter sw = File.AppendText(Logfile);
                sw.WriteLine(message);
                sw.Close();
                sw.Dispose();
            }
            catch
            {
            }
        }

        public override void RequestCustomCommand(string command)
        {
            // An empty command calls back with the flag set to true and is never sent. A busy
            // terminal, by contrast, raises a payment error and no callback.
            if (!command.ContainsData())
            {
                OnCustomCommandCallBack?.Invoke(this, new CustomCommandCallBackEventArgs(this, true, "Command is empty"));
                return;
            }
            string msg = ValidatePinpadRequest();
            if (msg.ContainsData())
            {
                RaisePaymentErrorEvent(msg);
                return;
            }

            _frmOciusPaywareReports = new frmOciusPaywareReports();
            try
            {
                _frmOciusPaywareReports.TopMost = true;
                _frmOciusPaywareReports.Initialize(_ociusCommunicator, command);
                _frmOciusPaywareReports.ShowDialog();
                // The "Command triggered" callback fires whenever the dialog closes normally,
                // whatever the form did with the command.
                OnCustomCommandCallBack?.Invoke(this, new CustomCommandCallBackEventArgs(this, false, "Command triggered"));
            }
            catch (System.Exception ex)
            {
                AddLog(ex.Message + ex.StackTrace);
                RaisePaymentErrorEvent(ex.Message + ex.StackTrace);
            }
            finally
            {                
                _frmOciusPaywareReports.Cleanup();
                _frmOciusPaywareReports.Dispose();
                _frmOciusPaywareReports = null;
            }
        }

        /// <summary>
        /// This overload lets the caller suppress the callback. Failures and exceptions are
        /// reported as user notifications instead of payment error events.
        /// </summary>
        public void RequestCustomCommand(string command, bool raiseCallBack)
        {
            if (!command.ContainsData())
            {
                if (raiseCallBack)
                {
                    OnCustomCommandCallBack?.Invoke(this, new CustomCommandCallBackEventArgs(this, true, "Command is empty"));
                }
                return;
            }
            // Unlike the other entry points, a busy terminal here only notifies the user; the
            // command is not sent.
            string msg = ValidatePinpadRequest();
            if (msg.ContainsData())
            {
                DisplayMessageToUser(msg);                
                return;
            }

            _frmOciusPaywareReports = new frmOciusPaywareReports();
            try
            {
                _frmOciusPaywareReports.TopMost = true;
                _frmOciusPaywareReports.Initialize(_ociusCommunicator, command);
                _frmOciusPaywareReports.ShowDialog();
                if (raiseCallBack)
                {
                    OnCustomCommandCallBack?.Invoke(this, new CustomCommandCallBackEventArgs(this, false, "Command triggered"));
                }
            }
            catch (System.Exception ex)
            {
                AddLog(ex.Message + ex.StackTrace);
                DisplayMessageToUser(ex.Message + ex.StackTrace);
            }
            finally
            {                
                _frmOciusPaywareReports.Cleanup();
                _frmOciusPaywareReports.Dispose();
                _frmOciusPaywareReports = null;
            }
        }


        #endregion

        #region Private/Extra

        private string ValidatePinpadRequest()
        {
            // Checks run in order: status socket, transaction socket, then open forms. The first
            // hit decides the message. An empty string means idle, and callers test it with
            // ContainsData.
            if (_ociusCommunicator.IsStatusSocketConencted())
            {
                return "Status port already connected. Please wait. If error perists, please restart Device Manager and FOH in correct order.";
            }
            if (_ociusCommunicator.IsTxnSocketConencted())
            {
                return "There is a transaction already in progress. Please wait. If error perists, please restart Device Manager and FOH in correct order.";
            }
            // IsAnyUserFormDisplayed also raises its own notify message, so a busy form produces
            // that notification plus whatever the caller raises with this return text.
            if (IsAnyUserFormDisplayed())
            {                
                return "Another command in progress. Try again later.";
            }
            return "";
        }


        public void ExtraConfigure()
        {
            // The form gets the live communicator, null if DeviceInitialize has not run, and a
            // back reference to this driver. The using block disposes it after the dialog closes.
            using (frmOciusPaywareConfiguration configForm = new frmOciusPaywareConfiguration())
            {
                configForm.SetOciusPaywareCommunicator(_ociusCommunicator,this);
                configForm.ShowDialog();
            }
        }


        private void DisplayMessageToUser(string message)
        {
            // The sender label is fixed, and every notification is also written to the log.
            OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs("OciusPayware", message));
            AddLog(message);
        }

        private String Optimize(String data)
        {
            // Every string field copied into event arguments passes through here for trimming.
            return data.TrimData();
        }

        #endregion

        #region Raising Events

        private void RaiseCardRegisteredSuccessEvent(String cardNo, String expiryDate, String startDate, String merchantNo, DateTime tranTime, String terminalId, String cardType, 
                                            String authCode, String verification, String captureMethod, String tokenId )
        {
    
            // No subscriber means no event and no log line. The startDate and merchantNo arguments
            // are ignored, the amount is fixed at zero, and the token id is trimmed like the other
            // fields.
            if (this.OnTokenGenerated != null)
            {
                TokenGeneratedEventArgs eventArgs = new TokenGeneratedEventArgs(this, Optimize(cardNo), Optimize(expiryDate), "","", tranTime, "", Optimize(terminalId), 
                                                        Optimize(cardType), 0.00M, "", Optimize(authCode), Optimize(verification), Optimize(captureMethod),Optimize(tokenId));                                                         
                this.OnTokenGenerated(this, eventArgs);
                AddLog(">> Raised Payment Processed Event");
            }
        }

        private void RaiseCardRegisteredFailureEvent(String cardNo, String expiryDate, String startDate, String merchantNo, DateTime tranTime, String terminalId, String cardType,
                                                     String authCode, String verification, String captureMethod)
        {
            if (this.OnTokenRefused != null)
            {
                // A refused token always carries OciusTransactionResult.Error, a zero amount and
                // an empty token id.
                TokenRefusedEventArgs args = new TokenRefusedEventArgs(this,  OciusTransactionResult.Error,Optimize(cardNo), Optimize(expiryDate), "", "", tranTime, "", Optimize(terminalId), Optimize(cardType),
                                                                0.00M, "", Optimize(authCode), Optimize(verification), Optimize(captureMethod),"");
                this.OnTokenRefused(this, args);
                AddLog(">> Raised Payment Processed Event");
            }
        }

        private void RaisePaymentApprovedEvent(decimal amount, DateTime tranDate, String terminalId, String cardType, String authCode,
                            String cardNo, String expiryDate, String startDate, String merchantNo, String verificationMethod, string captureMethod)
        {
            if (this.OnPaymentProcessed != null)
            {
                // Only amount, date, terminal, card type, auth code, verification and capture
                // method reach the event arguments. cardNo, expiryDate, startDate and merchantNo
                // are accepted but replaced by empty strings, and the amount is passed through
                // unchanged.
                PaymentProcessedEventArgs args = new PaymentProcessedEventArgs(this, amount, 0.00M, 0.00M, "", "", "", tranDate, "", Optimize(terminalId), Optimize(cardType),
                                                                0.00M, "", Optimize(authCode), Optimize(verificationMethod), Optimize(captureMethod));
                this.OnPaymentProcessed(this, args);
                AddLog(">> Raised Payment Processed Event");
            }
        }

        private void RaisePaymentRefusedEvent(decimal amount, DateTime tranDate, String terminalId, String cardType, String authCode,
                                            String cardNo, int responseCode, string errorMessage)
        {
            if (this.OnPaymentRefused != null)
            {
                // The message is built as the code, a colon and the trimmed text. For example,
                // code 5 with "Declined " gives "5: Declined".
                PaymentRefusedEventArgs args = new PaymentRefusedEventArgs(this, OciusTransactionResult.Error, amount, 0, 0, "", "", "", tranDate, "", Optimize(terminalId), Optimize(cardType),
                                                                0, "", Optimize(authCode), "", Optimize(cardType), Convert.ToString(responseCode) + ": " + Optimize(errorMessage));
                this.OnPaymentRefused(this, args);
                AddLog(">> Raised Payment Refused Event");
            }
        }

        private void RaisePaymentErrorEvent(string message)
        {
            // Like the other raisers, this does nothing when there are no subscribers, and then
            // the message is not logged either.
            if (this.OnPaymentError != null)
            {
                PaymentErrorEventArgs args = new PaymentErrorEventArgs(this, message);
                this.OnPaymentError(this, args);
                AddLog(">> Raised Payment Error Event:" + message);
            }
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            if (this.OnPaymentCancelled != null)
            {
                PaymentCancelledEventArgs args = new PaymentCancelledEventArgs(this, message);
                this.OnPaymentCancelled(this, args);
                AddLog(">> Raised Payment Cancelled Event:" + message);
            }
        }

        private void RaiseSavePaymentDataEvent(DateTime tranDate, String transactionId, String orderID, Boolean isApproved, decimal amount,
                                            String authCode, String data, string transactionType, bool isRecovered,
                                            String merchantReference, String terminalID)
        {
            // Unlike the other raisers, this one writes no log line.
            if (this.OnSavePaymentData != null)
            {
                this.OnSavePaymentData(this, new SavePaymentDataEventArgs(this, Optimize(data),tranDate,Optimize(transactionId),Optimize(orderID),isApproved,
                                                             amount, Optimize(authCode), Optimize(transactionType), isRecovered, Optimize(merchantReference), Optimize(terminalID) ));
            }
        }

        #endregion

        #region Handle Transaction Response

        /// <summary>
        /// Steps run in a fixed order, and each early return skips the rest. The form's error text
        /// means cancelled. A cancelled result gives "Cancelled", or for example
        /// "Cancelled:Timeout" when the response has an ErrorMessage. A register-only result raises
        /// token events. Any other result raises SavePaymentData and then exactly one approved or
        /// refused event.
        /// </summary>
        private void handleTransactionResponse(OciusPaywareTransactionResult response, String errorMessage)
        {            
            //From Pinpad
            if (errorMessage.ContainsData())
            {
                RaisePaymentCancelledEvent(errorMessage);
                return;
            }

            if (response.IsCancelled)
            {
                RaisePaymentCancelledEvent("Cancelled" + (response.ErrorMessage.ContainsData() ? ":" + response.ErrorMessage : ""));
                return;
            }

            decimal grossTranAmount = response.Amount;
            // The transaction time is the local clock when the response is handled, not a time
            // taken from the response.
            DateTime tranDate = DateTime.Now;
            String terminalId = response.TerminalId;
            String cardType = response.IssuerName;
            String authCode = response.AuthorizationCode;
            String verificationMethod = response.VerificationMethod;
            string txnType = response.TransactionType;
            string cardNo = response.Pan;
            bool txnStatus = response.SuccessfullPayment;
            String transRef = response.TransactionNumber;
            string captureMethod = response.CaptureMethod;
            string errormsg = response.ErrorMessage;
            string torradorRef = response.TorradorReference;
            string expiryDate = response.ExpiryDate;
            string tokenId = response.TokenId;
            int responseCode = response.ResponseCode;

            // Registration results return before SavePaymentData, so no payment record is raised
            // for a token request.
            if (response.RegisterOnly) {
                if (txnStatus)
                {
                    RaiseCardRegisteredSuccessEvent(cardNo, expiryDate, "", "", tranDate, terminalId, cardType, authCode, verificationMethod, captureMethod, tokenId);
                }
                else
                {
                    RaiseCardRegisteredFailureEvent(cardNo, expiryDate, "", "", tranDate, terminalId, cardType, authCode, verificationMethod, captureMethod);
                }
                return;
            }   

            // The merchant reference argument also receives the Torrador reference. A null
            // authorisation code is passed on as an empty string.
            RaiseSavePaymentDataEvent(tranDate, transRef, torradorRef, txnStatus, grossTranAmount,
                                        authCode==null?"":authCode, "", txnType, false, torradorRef, terminalId);

            // SavePaymentData has already been raised with the same status, so subscribers see the
            // record before the outcome.
            if (txnStatus)
            {
                RaisePaymentApprovedEvent(grossTranAmount, tranDate, terminalId, cardType, authCode, cardNo, "", "", "", verificationMethod, captureMethod);
            }
            else
            {
                RaisePaymentRefusedEvent(grossTranAmount, tranDate, terminalId, cardType, authCode, cardNo, responseCode, errormsg);
            }
        }

        #endregion

        #region Driver Form States

        private bool IsTransactionInProgress()
        {
            // A set form field is the only busy signal these checks use; no lock is involved.
            if (_frmOciusPaywarePinpad != null) { return true; }
            return false;
        }
        private bool IsLoginInProgress()
        {
            if (_frmOciusLogin != null) { return true; }
            return false;
        }
        private bool IsCustomCommandInProgress()
        {
            if (_frmOciusPaywareReports != null) { return true; }
            return false;
        }
        private bool IsAnyUserFormDisplayed()
        {
            // Checks run in the order transaction, login, custom command, and only the first match
            // is reported. Every call raises a notification as a side effect, even though the
            // caller may report the situation again.
            if (IsTransactionInProgress())
            {
                DisplayMessageToUser("Transaction in progress - Try again later.");
                return true;
            }
            if (IsLoginInProgress())
            {
                DisplayMessageToUser("Existing login in progress. Try again later.");
                return true;
            }
            if (IsCustomCommandInProgress())
            {
                DisplayMessageToUser("Another command in progress. Try again later.");
                return true;
            }
            return false;
        }

        #endregion

        public void ConnectStatus()
        {
            // While this status socket is connected, ValidatePinpadRequest refuses every login,
            // payment, token and command request.
            _ociusCommunicator.StatusSocketConnect();
        }

    }
}
