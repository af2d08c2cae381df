/*
 * Runs one card transaction through an OciusPaywareCommunicator and records the outcome in Result.
 * The caller calls Initialize, then shows the form. OnShown subscribes to the communicator's four
 * events and connects the status socket. Each status message updates the screen: the first Ready
 * sends the transaction record, some statuses are answered automatically, and prompts that need an
 * operator are shown through background workers and answered by the Yes, No and Ok buttons, which
 * pick a ContinueTxn action from the last status kept in _continueOn. Transaction messages, socket
 * errors, fatal statuses and the Cancel button fill in Result and close the form through CloseMe.
 */
using Torrador.DeviceManager.Shared.Extensions;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers
{
    public partial class frmOciusPaywarePinpad : Form
    {
        /// <summary>
        /// Filled with the request values by Initialize, then with the card and response details by
        /// the transaction handlers; the caller reads it after the form closes.
        /// </summary>
        public OciusPaywareTransactionResult Result { get; set; }
        /// <summary>
        /// Set only when connecting the status socket throws in OnShown; it is separate from
        /// Result.ErrorMessage.
        /// </summary>
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Set by CloseMe just before Close, so OnFormClosing lets the form's own close through
        /// while still blocking user closes.
        /// </summary>
        private bool _closeMe = false;
        /// <summary>
        /// Last status code received; null until the first status message, and every button handler
        /// ignores clicks while it is null.
        /// </summary>
        private StatusCodes? _continueOn = null;

        /// <summary>
        /// Must be set by Initialize before the form is shown, because OnShown subscribes to it and
        /// connects through it.
        /// </summary>
        public OciusPaywareCommunicator _ociusPaywareCommunicator;
        /// <summary>
        /// Makes sure SendTxnRecord is called at most once, however many Ready statuses arrive
        /// while this form is open.
        /// </summary>
        private bool _transactionRequestSent;
        /// <summary>
        /// Record from a ConfirmAuthCode transaction message that did not end the loop;
        /// GetValidationCheckMessage reads its AVS and CSC results. Every transaction message
        /// clears it first.
        /// </summary>
        private TRecordResponse _confirmAuthTRecord = null;
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread; it is started by Initialize and only
        /// reveals the Cancel button.
        /// </summary>
        private System.Windows.Forms.Timer _timeoutTimer;

        /// <summary>
        /// The Exit click is wired here once. Yes, No and Ok are wired in OnShown.
        /// </summary>
        public frmOciusPaywarePinpad()
        {
            InitializeComponent();
            _timeoutTimer = new System.Windows.Forms.Timer();            
            _timeoutTimer.Tick += _timeoutTimer_Tick;
            btnExit.Click += BtnExit_Click;
        }


        /// <summary>
        /// Resets Result for a new request. TransactionType is TOKEN whenever registerOnly is set,
        /// whatever refund says; otherwise it is REFUND or SALE. The timeout is in seconds: 30
        /// becomes an interval of 30000 ms. Zero or less leaves the timer stopped, so Cancel stays
        /// hidden.
        /// </summary>
        public void Initialize(OciusPaywareCommunicator ociusPaywareCommunicator, decimal amount, bool refund, string reference, bool cardholderNotPresent, bool registerOnly, int timeoutInternval)
        {
            _confirmAuthTRecord = null;
            Result = new OciusPaywareTransactionResult();
            Result.Amount = amount;
            Result.TorradorReference = reference;
            Result.Refund = refund;
            Result.CardHolderNotPresent = cardholderNotPresent;
            Result.RegisterOnly = registerOnly;
            Result.ErrorMessage = "";
            Result.TransactionType = registerOnly ? "TOKEN" : (refund ? "REFUND" : "SALE");
            _ociusPaywareCommunicator = ociusPaywareCommunicator;
            btnExit.Visible = false;

            if (timeoutInternval > 0)
            {
                _timeoutTimer.Interval = timeoutInternval * 1000;
                _timeoutTimer.Start();
            }
        }

        /// <summary>
        /// A transaction socket error ends the dialog as a cancellation carrying the socket's
        /// message.
        /// </summary>
        private void _ociusPaywareCommunicator_OnTxnSocketError(object sender, OciusPaywareTxnSocketErrorEventArgs e)
        {
            Result.IsCancelled = true;
            Result.ErrorMessage = e.Message;
            
            CloseMe();
        }

        /// <summary>
        /// Handled the same way as a transaction socket error.
        /// </summary>
        private void _ociusPaywareCommunicator_OnStatusSocketError(object sender, OciusPaywareStatusSocketErrorEventArgs e)
        {

            Result.IsCancelled = true;
            Result.ErrorMessage = e.Message;
            CloseMe();
        }

        /// <summary>
        /// Copies the record's fields into Result, then decides from the status code whether to
        /// close. Only ConfirmAuthCode with a record whose TerminateLoop is "0" returns early; the
        /// record is kept for the auth code prompt. Every other path, including ConfirmAuthCode
        /// without a record, ends in CloseMe.
        /// </summary>
        private void _ociusPaywareCommunicator_OnTxnMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {
            _confirmAuthTRecord = null;
            if (e.TRecord != null)
            {
                Result.TerminalId = e.TRecord.TerminalID;
                
                Result.TokenId = e.TRecord.TokenID;
                Result.Pan = e.TRecord.PAN;
                Result.ExpiryDate = e.TRecord.ExpiryDate;
                Result.ErrorMessage = "";
                // The record's Result enum is stored as its integer value.
                Result.ResponseCode = (int)e.TRecord.Result;
                Result.TransactionNumber = e.TRecord.TransactionID;                
                Result.IssuerName = e.TRecord.SchemeName;
                Result.AuthorizationCode = e.TRecord.AuthCode;
                Result.VerificationMethod = e.TRecord.CustomerVerificationMethod;
                Result.CaptureMethod = e.TRecord.CaptureMethod;
            }
            if (e.StatusCode == StatusCodes.TransactionCancelled)
            {
                Result.IsCancelled = true;
            }
            else if (e.StatusCode == StatusCodes.SuccesfullPayment)
            {
                Result.SuccessfullPayment = true;
            }            
            else if (e.StatusCode == StatusCodes.UnsuccesfullPayment)
            {
                // Without a record the error message keeps whatever it held before; Initialize
                // sets it to empty.
                if (e.TRecord != null)
                    Result.ErrorMessage = e.StatusDescription;
                Result.SuccessfullPayment = false;
            }            
            else if(e.StatusCode == StatusCodes.ConfirmAuthCode)
            {
                if(e.TRecord != null)
                {
                    _confirmAuthTRecord = e.TRecord;
                    if (e.TRecord.TerminateLoop == "0") { return; }                    
                }
            }
            else
            {
                // Any status not handled above is reported with the enum name of the code and
                // treated as a failed payment.
                Result.ErrorMessage = "Unidentifier status:" + e.StatusCode.ToString();                
                Result.SuccessfullPayment = false;
            }            
            CloseMe();

        }
        /// <summary>
        /// Saves the code for the button handlers, then resets the screen to PROCESSING with the
        /// terminal's screen message, or the status description when that is empty, and hides all
        /// prompts. Statuses not matched below just leave that screen showing.
        /// </summary>
        private void _ociusPaywareCommunicator_OnStatusMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {

            _continueOn = e.StatusCode;
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "PROCESSING";
                lblDL2.Text = e.ScreenMessage.ContainsData() ? e.ScreenMessage : e.StatusDescription;
                btnYes.Text = "";
                btnNo.Text = "";
                btnOk.Text = "";
                btnYes.Visible = false;
                btnNo.Visible = false;
                btnOk.Visible = false;
                pnlUserInput.Visible = false;
            });
            // Ready is the trigger for sending the transaction record built from the values kept
            // in Result.
            if (e.StatusCode == StatusCodes.Ready)
            {
                if (!_transactionRequestSent)
                {
                    _transactionRequestSent = true;
                    _ociusPaywareCommunicator.SendTxnRecord(Result.Amount, Result.TorradorReference, "", Result.Refund, Result.CardHolderNotPresent, Result.RegisterOnly);
                }
            }
            else
            {



                // These statuses end the dialog with a message from BuildErrorMessage. IsCancelled
                // and SuccessfullPayment are left unchanged.
                if (e.StatusCode == StatusCodes.LoginRequired ||
                e.StatusCode == StatusCodes.PEDUnavailable ||
                e.StatusCode == StatusCodes.SubmittingOfflineTxns ||
                e.StatusCode == StatusCodes.ServerError ||
                e.StatusCode == StatusCodes.ServiceNotAllowed)
                {
                    Result.ErrorMessage = BuildErrorMessage(e);
                    CloseMe();
                }
                else if (e.StatusCode == StatusCodes.WaitingForCashback)
                {
                    // Cashback is always declined without asking the operator.
                    _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.CasbackNotRequired, "");
                }
                else if (e.StatusCode == StatusCodes.ContinueRequired)
                {
                    // A plain continue request is answered at once.
                    _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ContinueTransaction, "");
                }
                else if (e.StatusCode == StatusCodes.SigConfirmationRequired)
                {
                    // DoWork runs on a pool thread and blocks in Invoke until the UI thread has
                    // applied the prompt, so this handler does not wait for that.
                    System.ComponentModel.BackgroundWorker w = new System.ComponentModel.BackgroundWorker();
                    w.DoWork += SignatureVerificationWorker_DoWork;
                    w.RunWorkerAsync(e);
                }
                else if (e.StatusCode == StatusCodes.CustomerReceiptRequired)
                {
                    System.ComponentModel.BackgroundWorker w = new System.ComponentModel.BackgroundWorker();
                    w.DoWork += CustomerReceiptRequiredWorker_DoWork;
                    w.RunWorkerAsync(e);
                }
                else if (e.StatusCode == StatusCodes.VoiceReferral)
                {
                    System.ComponentModel.BackgroundWorker w = new System.ComponentModel.BackgroundWorker();
                    w.DoWork += ReferralRequiredWorker_DoWork;
                    w.RunWorkerAsync(e);
                }
                else if (e.StatusCode == StatusCodes.RegisterForAccountOnFile)
                {
                    // This worker shows nothing; it declines account-on-file registration.
                    System.ComponentModel.BackgroundWorker w = new System.ComponentModel.BackgroundWorker();
                    w.DoWork += RegisterForAccountOnFile_DoWork;
                    w.RunWorkerAsync(e);
                }
                else if (e.StatusCode == StatusCodes.ConfirmAuthCode)
                {
                    System.ComponentModel.BackgroundWorker w = new System.ComponentModel.BackgroundWorker();
                    w.DoWork += ConfirmAuthCodeWorker_DoWork;
                    w.RunWorkerAsync(e);
                }
                else if (e.StatusCode == StatusCodes.ServerConnectionFailed)
                {
                    // A lost server connection is answered with a reconnect request and no prompt.
                    _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReconnectToServer, "");
                }
                else if (e.StatusCode == StatusCodes.OutOfPaper)
                {
                    System.ComponentModel.BackgroundWorker w = new System.ComponentModel.BackgroundWorker();
                    w.DoWork += ConfirmReplacepaperWorker_DoWork;
                    w.RunWorkerAsync(e);
                }
            }

        }
      

        /// <summary>
        /// Shows the out-of-paper prompt with only the Ok button; BtnOk_Click answers it with
        /// ReprintReceipt.
        /// </summary>
        private void ConfirmReplacepaperWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                var args = e.Argument as OciusPaywareStatusMessageArgs;
                lblDL1.Text = "OUT OF PAPER";
                lblDL2.Text = "Please change the roll";
                btnNo.Text = "";
                btnYes.Text = "";
                btnOk.Text = "Done";
                btnYes.Visible = false;
                btnNo.Visible = false;
                btnOk.Visible = true;
                pnlUserInput.Visible = false;
            });
        }

        /// <summary>
        /// Shows the terminal's parameters plus AVS and CSC results from _confirmAuthTRecord. Those
        /// results appear only if the transaction message came before this status. The code panel
        /// stays hidden, so Authorise sends no code.
        /// </summary>
        private void ConfirmAuthCodeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                var args = e.Argument as OciusPaywareStatusMessageArgs;
                lblDL1.Text = args.ScreenMessage;
                lblDL2.Text = args.Parameters + GetValidationCheckMessage();
                btnYes.Text = "Authorise";
                btnNo.Text = "Reject";
                btnOk.Text = "";
                pnlUserInput.Visible = false;
                lblAuthCode.Text = "Code:";

                btnYes.Visible = true;
                btnNo.Visible = true;
                btnOk.Visible = false;
                txtInput.BackColor = Color.White;
            });
        }

        /// <summary>
        /// Declines registration with no prompt to the operator.
        /// </summary>
        private void RegisterForAccountOnFile_DoWork(object sender, DoWorkEventArgs e)
        {
            _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.AccountOnFileRegNotRequired, "");
        }

        /// <summary>
        /// Shows the code entry panel; btnYes_Click refuses to continue until a code is typed.
        /// </summary>
        private void ReferralRequiredWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                var args = e.Argument as OciusPaywareStatusMessageArgs;
                lblDL1.Text = args.ScreenMessage;
                lblDL2.Text = args.Parameters;
                btnYes.Text = "Authorise";
                btnNo.Text = "Reject";
                btnOk.Text = "";
                pnlUserInput.Visible = true;
                lblAuthCode.Text = "Code:";

                btnYes.Visible = true;
                btnNo.Visible = true;
                btnOk.Visible = false;
                txtInput.BackColor = Color.White;
            });
        }

        /// <summary>
        /// Yes and No map to accepting or rejecting the customer receipt in the click handlers.
        /// </summary>
        private void CustomerReceiptRequiredWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                var args = e.Argument as OciusPaywareStatusMessageArgs;
                lblDL1.Text = "PROCESSING";
                lblDL2.Text = "PRINT CUSTOMER RECEIPT?";
                btnYes.Text = "Yes";
                btnNo.Text = "No";
                btnOk.Text = "";

                btnYes.Visible = true;
                btnNo.Visible = true;
                btnOk.Visible = false;
                pnlUserInput.Visible = false;
            });
        }

        /// <summary>
        /// The operator confirms or rejects the signature; the handlers send ConfirmSignature or
        /// RejectSignature.
        /// </summary>
        private void SignatureVerificationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                var args = e.Argument as OciusPaywareStatusMessageArgs;
                lblDL1.Text = args.ScreenMessage;
                lblDL2.Text = "SIGNATURE VERIFIED?";
                btnYes.Text = "Yes";
                btnNo.Text = "No";
                btnOk.Text = "";

                btnYes.Visible = true;
                btnNo.Visible = true;
                btnOk.Visible = false;
                pnlUserInput.Visible = false;
            });
        }


        /// <summary>
        /// Detaches all four handlers so that later communicator events no longer reach this closed
        /// form, and stops the timer. The status socket stays connected until Cleanup is called.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            _ociusPaywareCommunicator.OnStatusMessageRecieved -= _ociusPaywareCommunicator_OnStatusMessageRecieved;
            _ociusPaywareCommunicator.OnTxnMessageRecieved -= _ociusPaywareCommunicator_OnTxnMessageRecieved;
            _ociusPaywareCommunicator.OnStatusSocketError -= _ociusPaywareCommunicator_OnStatusSocketError;
            _ociusPaywareCommunicator.OnTxnSocketError -= _ociusPaywareCommunicator_OnTxnSocketError;
            _timeoutTimer.Stop();
        }

        /// <summary>
        /// Blocks user closes, such as Alt+F4, until CloseMe has set _closeMe. Other close reasons
        /// are not blocked.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing && !_closeMe)
                e.Cancel = true;

        }

        /// <summary>
        /// Sets up the waiting screen and pumps messages so it is painted before the handlers are
        /// attached and the status socket connects. A connection failure sets the form's
        /// ErrorMessage, not Result's, and closes.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.TopMost = true;
            lblDL1.Text = "PROCESSING";
            lblDL2.Text = "Please wait...";
            btnYes.Visible = false;
            btnYes.Text = "";
            btnNo.Visible = false;
            btnNo.Text = "";
            btnOk.Visible = false;
            btnOk.Text = "";
            btnYes.Click += btnYes_Click;
            btnNo.Click += btnNo_Click;
            btnOk.Click += BtnOk_Click;
            Application.DoEvents();
            Application.DoEvents();
            Application.DoEvents();

            _ociusPaywareCommunicator.OnStatusMessageRecieved += _ociusPaywareCommunicator_OnStatusMessageRecieved;
            _ociusPaywareCommunicator.OnTxnMessageRecieved += _ociusPaywareCommunicator_OnTxnMessageRecieved;
            _ociusPaywareCommunicator.OnStatusSocketError += _ociusPaywareCommunicator_OnStatusSocketError;
            _ociusPaywareCommunicator.OnTxnSocketError += _ociusPaywareCommunicator_OnTxnSocketError;
            try
            {
                _ociusPaywareCommunicator.StatusSocketConnect();
            }
            catch (Exception ex)
            {
                ErrorMessage = "Error sending message to Pinpad. If pinpad is still processing payment, please handle it manually. Details: " + ex.Message;
                CloseMe();
            }


        }
        /// <summary>
        /// Changes only the top line, and is marshalled to the UI thread.
        /// </summary>
        private void DisplayMessage(string message)
        {
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = message;
            });
        }
        /// <summary>
        /// Runs on the UI thread. The flag must be set before Close, or OnFormClosing would cancel
        /// the close.
        /// </summary>
        private void CloseMe()
        {
            InvokeIfRequired(this, () =>
            {
                _closeMe = true;
                _timeoutTimer.Stop();
                Close();
            });
        }

        /// <summary>
        /// Uses Invoke, not BeginInvoke, so the calling thread waits until the UI thread has run
        /// the action.
        /// </summary>
        public void InvokeIfRequired(Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Clicks before any status are ignored. For VoiceReferral with no code in the box
        /// (ContainsData false), the box turns red and nothing is sent. Otherwise the screen goes
        /// back to waiting and the action matching _continueOn is sent. Other statuses only reset
        /// the screen.
        /// </summary>
        private void btnYes_Click(object sender, EventArgs e)
        {
            if (!_continueOn.HasValue)
                return;

            if (_continueOn == StatusCodes.VoiceReferral && !txtInput.Text.ContainsData())
            {
                txtInput.BackColor = Color.Red;
                return;

            }

            InvokeIfRequired(this, () =>
           {
               lblDL1.Text = "PROCESSING";
               lblDL2.Text = "Please wait...";
               btnYes.Visible = false;
               btnYes.Text = "";
               btnNo.Visible = false;
               btnNo.Text = "";
               btnOk.Visible = false;
               btnOk.Text = "";
           });
            if (_continueOn == StatusCodes.SigConfirmationRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ConfirmSignature, "");
            }
            else if (_continueOn == StatusCodes.CustomerReceiptRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.AcceptCustomerReceipt, "");
            }
            else if (_continueOn == StatusCodes.VoiceReferral)
            {
                txtInput.BackColor = Color.White;
                pnlUserInput.Visible = false;
                // The typed code, uppercased and at most 9 letters or digits, goes to the terminal
                // as the authorisation code.
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.VoiceReferalAuthorised, txtInput.Text);
            }
            else if (_continueOn == StatusCodes.ConfirmAuthCode)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ConfirmAuthCode, "");
            }


        }
        /// <summary>
        /// Mirrors btnYes_Click with the reject actions; a referral rejection needs no code and
        /// sends an empty one.
        /// </summary>
        private void btnNo_Click(object sender, EventArgs e)
        {
            if (!_continueOn.HasValue)
                return;
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "PROCESSING";
                lblDL2.Text = "Please wait...";
                btnYes.Visible = false;
                btnYes.Text = "";
                btnNo.Visible = false;
                btnNo.Text = "";
                btnOk.Visible = false;
                btnOk.Text = "";
            });
            if (_continueOn == StatusCodes.SigConfirmationRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.RejectSignature, "");
            }
            else if (_continueOn == StatusCodes.CustomerReceiptRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.RejectCustomerReceipt, "");
            }
            else if (_continueOn == StatusCodes.VoiceReferral)
            {
                txtInput.BackColor = Color.White;
                pnlUserInput.Visible = false;
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.VoiceReferalRejected, "");
            }
            else if (_continueOn == StatusCodes.ConfirmAuthCode)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.RejectAuthCode, "");
            }


        }


        /// <summary>
        /// Only the out-of-paper prompt uses Ok; for any other status it just resets the screen.
        /// </summary>
        private void BtnOk_Click(object sender, EventArgs e)
        {
            if (!_continueOn.HasValue)
                return;
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "PROCESSING";
                lblDL2.Text = "Please wait...";
                btnYes.Visible = false;
                btnYes.Text = "";
                btnNo.Visible = false;
                btnNo.Text = "";
                btnOk.Visible = false;
                btnOk.Text = "";
            });
            if (_continueOn == StatusCodes.OutOfPaper)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReprintReceipt, "");
            }

        }

        /// <summary>
        /// Order of preference: the screen message as it is, then the numeric status code, a colon
        /// and the description, then the word Error when both are empty.
        /// </summary>
        private string BuildErrorMessage(OciusPaywareStatusMessageArgs e)
        {
            if (e.ScreenMessage.ContainsData()) { return e.ScreenMessage; };
            if (e.StatusDescription.ContainsData()) { return Convert.ToInt32(e.StatusCode) + ":" + e.StatusDescription; };
            return "Error";
        }

        /// <summary>
        /// Disconnects the status socket; closing the form does not do this, so the caller must
        /// call it.
        /// </summary>
        public void Cleanup()
        {
            _ociusPaywareCommunicator.StatusSocketDisconnect();

        }

        /// <summary>
        /// Letters, digits and backspace pass through; all other keys are swallowed. Upper case and
        /// the 9 character limit are set on the text box.
        /// </summary>
        private void txtInput_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
                e.Handled = false;
            else
                e.Handled = true;
        }

        /// <summary>
        /// Joins the AVS and CSC results into one line after a line break. With house number "2"
        /// and postcode "4" it gives "HouseNo=Matched - Postcode=Not Matched". If the house number
        /// is empty the line starts with " - Postcode=". With no record or no results it returns
        /// empty.
        /// </summary>
        private string GetValidationCheckMessage()
        {
            string result = "";
            var t = _confirmAuthTRecord;
            if (t == null)
                return "";

            if (t.AVSHouseNumberResult.ContainsData())
            { 
              result += "HouseNo=" + GetValidateCheckEnumMessage(t.AVSHouseNumberResult);
            }
            if (t.AVSPostCodeResult.ContainsData())
            {
                result += " - Postcode=" + GetValidateCheckEnumMessage(t.AVSPostCodeResult);
            }
            if (t.CSCResult.ContainsData())
            {
                result += " - CSC=" + GetValidateCheckEnumMessage(t.CSCResult);
            }

            if (result.ContainsData())
                return Environment.NewLine + result;


            return "";            
        }

        /// <summary>
        /// Only "0", "1", "2" and "4" have labels; any other value, "3" included, gives an empty
        /// string, so the line shows for example "CSC=" with nothing after it.
        /// </summary>
        private string GetValidateCheckEnumMessage(string value)
        {

            if (value.ContainsData())
            {
               switch(value)
                {
                    case "0":
                        return "Unknown";
                    case "1":
                        return "Not Checked";
                   case "2":
                        return "Matched";
                    case "4":
                        return "Not Matched";
                    default:
                        return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Stopping on the first tick makes the timeout fire only once; it just reveals Cancel and
        /// does not end the transaction.
        /// </summary>
        private void _timeoutTimer_Tick(object sender, EventArgs e)
        {
            _timeoutTimer.Stop();            
            btnExit.Visible = true;
        }

        /// <summary>
        /// Disabling the button stops a second cancel request. The form closes as cancelled right
        /// after the request is sent, without waiting for the terminal to reply.
        /// </summary>
        private void BtnExit_Click(object sender, EventArgs e)
        {
            btnExit.Enabled = false;
            _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.CancelTransaction, "");
            Result.IsCancelled = true;
            Result.ErrorMessage = "The transaction was cancelled while it was in progress. The payment was not processed in the Torrador software. However, payment may have been taken from the customer.";
            CloseMe();
        }
    }
}
