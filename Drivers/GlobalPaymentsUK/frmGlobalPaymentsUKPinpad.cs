/*
 * Drives one card payment or refund on the pinpad as a modal dialog: Initialize stores the host,
 * login and amount, and OnShown sends the payment request and starts listening to the host. Each
 * raw message from the host is parsed and handled in _host_MessageRecieved: a payment result is
 * followed by a receipt request, and a receipt is printed, then either closes the form or starts a
 * Yes/No signature check. That check is answered by the buttons or by a 60-second timer, and a No
 * or a timeout sends a reversal whose response closes the form. The caller reads PaymentMetaData
 * and ErrorMessage after the form closes.
 */
using System;
using System.Windows.Forms;
using Torrador.DeviceManager.Shared.Extensions;
using Timer = System.Windows.Forms.Timer;

namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    public partial class frmGlobalPaymentsUKPinpad : Form
    {
        /// <summary>
        /// Same value as the default Currency of GlobalPaymentsUKPaymentRequest, set explicitly on
        /// the request built in OnShown.
        /// </summary>
        private const int Currency = 826;
        private GlobalPaymentsUKServiceHost _host;
        private GlobalPaymentsUKLoginInfo _loginInfo;
        /// <summary>
        /// Set only by CloseMe; OnFormClosing lets a user-initiated close through only once this is
        /// true.
        /// </summary>
        private bool _closeMe;

        /// <summary>
        /// Raised through PrintReceipt for the merchant, cardholder and void receipts; the width
        /// passed is always null here.
        /// </summary>
        public event GlobalPaymentsUKReceiptReadyHandler OnReceiptReady;

        /// <summary>
        /// Holds the outcome for the caller; PaymentCollectedSuccessfully on it is true only if the
        /// payment succeeded and any required signature check was answered Yes.
        /// </summary>
        public GlobalPaymentsUKPaymentMetaData PaymentMetaData { get; private set; }
        /// <summary>
        /// Stays empty unless a send to the pinpad failed or the pinpad disconnected.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public frmGlobalPaymentsUKPinpad()
        {
            InitializeComponent();
        }

        private Timer _timerSignatureVerifications = new Timer();
        /// <summary>
        /// Must be called before the form is shown, because OnShown and every handler dereference
        /// _host, _loginInfo and PaymentMetaData.
        /// </summary>
        public void Initialize(GlobalPaymentsUKServiceHost host, GlobalPaymentsUKLoginInfo loginInfo, decimal amount, bool refund, String reference, bool cardholderNotPresent)
        {
            _host = host;
            _loginInfo = loginInfo;
            ErrorMessage = "";

            _timerSignatureVerifications = new Timer();
            // 60000 ms gives the operator 60 seconds to answer the signature prompt; the timer is
            // switched on only in SignatureVerificationWorker_DoWork.
            _timerSignatureVerifications.Interval = 60000;
            _timerSignatureVerifications.Enabled = false;
            _timerSignatureVerifications.Tick += _timerSignatureVerifications_Tick;

            PaymentMetaData = new GlobalPaymentsUKPaymentMetaData()
            {
                AmountRequested = amount,
                EPosReference = loginInfo.EPosNumber,
                Refund = refund,
                CardholderNotPresent = cardholderNotPresent,
                MerchantReference = reference
            };
        }

        /// <summary>
        /// A Windows Forms timer, so this runs on the UI thread; it disables itself first so only
        /// one reversal is sent, and the form then closes when the Reversal response arrives.
        /// </summary>
        void _timerSignatureVerifications_Tick(object sender, EventArgs e)
        {
            _timerSignatureVerifications.Enabled = false;

            btnNo.Enabled = false;
            btnYes.Enabled = false;

            lblClickMessage.Text = "Rolling back...";
            PaymentMetaData.SignatureVerified = false;
            // Safe to dereference Receipt here because the timer is only enabled after a receipt
            // has been stored.
            var reversal = new GlobalPaymentsUKReversalRequest(PaymentMetaData.Receipt.MetaData.TransactionNumber, _loginInfo.EPosNumber);
            _host.SendMessage(reversal.GetString());
        }


        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Detaching from the host stops later messages or disconnects from touching this
            // closed form.
            _timerSignatureVerifications.Tick -= _timerSignatureVerifications_Tick;
            _host.MessageRecieved -= _host_MessageRecieved;
            _host.ClientDisconnected -= _host_ClientDisconnected;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only user closes are blocked; CloseMe sets _closeMe before calling Close, and other
            // close reasons pass through.
            if (e.CloseReason == CloseReason.UserClosing && !_closeMe)
            {
                e.Cancel = true;
            }
        }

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

            btnYes.Click += btnYes_Click;
            btnNo.Click += btnNo_Click;

            // Pumps the message queue so the new label text is painted before the request goes
            // out.
            Application.DoEvents();
            Application.DoEvents();
            Application.DoEvents();

            PaymentMetaData.CurrentStep = GlobalPaymentsUKPaymentStep.Started;

            var paymentReq = new GlobalPaymentsUKPaymentRequest
            {
                Amount = PaymentMetaData.AmountRequested,
                Currency = Currency,
                EPosNumber = _loginInfo.EPosNumber,
                PaymentType = PaymentMetaData.Refund ? GlobalPaymentsUKPaymentMode.Refund : GlobalPaymentsUKPaymentMode.Sale,
                PaymentMode = (PaymentMetaData.CardholderNotPresent) ? 1 : 0
            };

            var str = paymentReq.GetString();

            // Subscribing before the send ensures a response that arrives right after SendMessage
            // still reaches the handlers.
            _host.MessageRecieved += _host_MessageRecieved;
            _host.ClientDisconnected += _host_ClientDisconnected;

            try
            {
                // For example, EPosNumber 5 and Amount 12.50 give a message starting with "05" and
                // "00001250".
                _host.SendMessage(str);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Error sending message to Pinpad. If pinpad is still processing payment, please handle it manually. Details: " + ex.Message;
                CloseMe();
                return;
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so the work is marshalled; a disconnect at any step
        /// ends the dialog with an error.
        /// </summary>
        private void _host_ClientDisconnected(object sender, ClientConnectionEventArgs args)
        {
            InvokeIfRequired(this, () =>
            {
                ErrorMessage = "Connection lost with the pinpad. If pinpad is still processing payment, please handle it manually.";
                lblDL1.Text = "Error";
                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
                CloseMe();
            });
        }


        /// <summary>
        /// Handles every parsed message; unknown XML documents give null from FromString and are
        /// ignored.
        /// </summary>
        void _host_MessageRecieved(object sender, RawMessageEventArgs args)
        {
            var response = GlobalPaymentsUKResponseMessage.FromString(args.RawMessage);
            if (response == null)
            {
                return;
            }

            if (response.MessageType == GlobalPaymentsUKResponseMessageType.PaymentFinalization)
            {
                var finResp = response as GlobalPaymentsUKResponseMessagePaymentFinalization;

                PaymentMetaData.FinalizationResponse = finResp;

                // Status 0 marks the initial payment as successful and asks the pinpad for the
                // receipts.
                if (finResp.TransactionStatus == 0) //Success
                {
                    DisplayMessage("Success");

                    PaymentMetaData.SuccessInitial = true;
                    RequestReceiptsFromPinpad();
                }
                else
                {
                    DisplayMessage(finResp.GetUserMessage());
                    // Status 6 is a cancel: no receipt is requested and the form closes with
                    // IsCancelled set.
                    if (finResp.TransactionStatus == 6) //cancel.
                    {
                        PaymentMetaData.SuccessInitial = false;
                        PaymentMetaData.IsCancelled = true;
                        CloseMe();
                    }
                    else
                    {
                        // Any other status still asks for the receipt, but SuccessInitial stays
                        // false, so GetDeclineMessage returns the message from
                        // FinalizationResponse.
                        RequestReceiptsFromPinpad();
                    }
                }
            }
            else if (response.MessageType == GlobalPaymentsUKResponseMessageType.Broadcast)
            {
                var broadcast = response as GlobalPaymentsUKResponseMessagePaymentBroadcast;
                // The Description is shown; the Code only when there is no Description.
                DisplayMessage(broadcast.Description.ContainsData() ? broadcast.Description : broadcast.Code);
            }
            else if (response.MessageType == GlobalPaymentsUKResponseMessageType.Receipt)
            {
                var receipt = response as GlobalPaymentsUKResponseMessageReceipt;

                // Stored before any prompt, because the buttons and the timer read the transaction
                // number and the cardholder receipts from it.
                PaymentMetaData.Receipt = receipt;

                // The merchant copy is always printed first, before the signature step or any
                // cardholder copy.
                PrintReceipt(null, receipt.MerchantReceipt);

                // With signature verification the form stays open for the Yes/No answer; otherwise
                // it closes straight after printing.
                if (receipt.MetaData.RequiresSignatureVerification)
                {
                    RequestSignatureVerification(receipt);
                }
                else
                {
                    if (receipt.MetaData.PrintCardHolderReceiptByDefault)
                    {
                        PrintReceipt(null, receipt.CardHolderReceipt);
                    }
                    
                    CloseMe();
                }

            }
            else if (response.MessageType == GlobalPaymentsUKResponseMessageType.Reversal)
            {
                var reversal = response as GlobalPaymentsUKResponseMessagePaymentReversal;
                PaymentMetaData.ReversalResponse = reversal;
                // A successful reversal prints the void cardholder receipt; a failed one prints
                // the normal cardholder receipt, since the payment stands.
                if (reversal.TransactionStatus == 0) //Success
                {
                    PaymentMetaData.SignatureVerificationReversalSuccess = true;
                    DisplayMessage("PAYMENT REVERSED");
                    PrintReceipt(null, PaymentMetaData.Receipt.CardHolderReceiptVoid);
                    CloseMe();
                }
                else
                {
                    PaymentMetaData.SignatureVerificationReversalSuccess = false;
                    DisplayMessage("REVERSAL FAILURE");
                    PrintReceipt(null, PaymentMetaData.Receipt.CardHolderReceipt);
                    CloseMe();
                }
            }
        }

        /// <summary>
        /// Setting SignatureVerificationRequired means PaymentCollectedSuccessfully now needs
        /// SignatureVerified, which only the Yes button sets.
        /// </summary>
        private void RequestSignatureVerification(GlobalPaymentsUKResponseMessageReceipt reciept)
        {
            PaymentMetaData.CurrentStep = GlobalPaymentsUKPaymentStep.SignatureVerifiction;
            PaymentMetaData.SignatureVerificationRequired = true;
            // The worker's DoWork at once marshals back to the UI thread, so the prompt is shown
            // after this handler returns.
            var worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += SignatureVerificationWorker_DoWork;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Shows the same Yes/No buttons as the signature prompt, but the CardHolderCopyPrompt step
        /// makes Yes print the cardholder copy and No just close.
        /// </summary>
        private void PromptForCardHolderReceipt(GlobalPaymentsUKResponseMessageReceipt reciept)
        {
            PaymentMetaData.Receipt = reciept;
            PaymentMetaData.CurrentStep = GlobalPaymentsUKPaymentStep.CardHolderCopyPrompt;


            var worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += CardHolderReceiptPrompt_DoWork;
            worker.RunWorkerAsync();
        }

        void CardHolderReceiptPrompt_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
                                       {
                                           lblDL1.Text = "PRINT CARDHOLDER RECEIPT?";
                                           btnYes.Text = "Yes";
                                           btnNo.Text = "No";
                                           btnYes.Visible = true;
                                           btnNo.Visible = true;
                                       });
        }


        private void SignatureVerificationWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                // Enabled inside the invoked action so the Forms timer is started on the UI thread
                // that runs its Tick.
                _timerSignatureVerifications.Enabled = true;
                lblDL1.Text = "SIGNATURE VERIFIED?";
                btnYes.Text = "Yes";
                btnNo.Text = "No";
                btnYes.Visible = true;
                btnNo.Visible = true;
            });
        }

        private void RequestReceiptsFromPinpad()
        {
            // The receipt request is sent from a worker thread rather than from inside the message
            // handler.
            var worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += requestReceiptWorker_DoWork;
            worker.RunWorkerAsync();

        }

        void requestReceiptWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var receiptReq = new GlobalPaymentsUKReceiptRequest { EPosNumber = _loginInfo.EPosNumber };
            try
            {
                _host.SendMessage(receiptReq.GetString());
            }
            catch (Exception ex)
            {
                // The worker has no completion handler, so a failed send ends the form here.
                ErrorMessage = "Error sending message to Pinpad. If pinpad is still processing payment, please handle it manually. Details: " + ex.Message;
                CloseMe();
            }
        }


        /// <summary>
        /// With no subscriber to OnReceiptReady nothing is printed and no error is raised.
        /// </summary>
        private void PrintReceipt(int? width, string data)
        {
            if (OnReceiptReady != null)
            {
                OnReceiptReady(this, new GlobalPaymentsUKReceiptReadyEventArgs(width, data));
            }
        }

        #region Utils

        /// <summary>
        /// Display Message
        /// </summary>
        /// <param name="message">Message to display</param>
        private void DisplayMessage(string message)
        {
            InvokeIfRequired(this, () => lblDL1.Text = message);
        }

        /// <summary>
        /// Close me
        /// </summary>
        private void CloseMe()
        {
            // The flag must be set before Close, otherwise OnFormClosing could cancel a close
            // raised as a user close.
            InvokeIfRequired(this, () =>
                                       {
                                           _closeMe = true;
                                           Close();
                                       });
        }

        /// <summary>
        /// Uses Invoke, not BeginInvoke, so a caller on another thread waits until the action has
        /// run on the UI thread.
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
        #endregion

        private void btnYes_Click(object sender, EventArgs e)
        {
            // Without a stored receipt there is nothing to confirm or print, so either button just
            // closes the form.
            if (PaymentMetaData.Receipt == null)
            {
                CloseMe();
                return;
            }

            // Yes during the signature step confirms the payment and prints the cardholder copy;
            // the form then closes and the timer's Tick is detached.
            if (PaymentMetaData.CurrentStep == GlobalPaymentsUKPaymentStep.SignatureVerifiction)
            {
                PaymentMetaData.SignatureVerified = true;
                PrintReceipt(null, PaymentMetaData.Receipt.CardHolderReceipt);
            }
            else if (PaymentMetaData.CurrentStep == GlobalPaymentsUKPaymentStep.CardHolderCopyPrompt)
            {
                PrintReceipt(null, PaymentMetaData.Receipt.CardHolderReceipt);
            }

            CloseMe();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            if (PaymentMetaData.Receipt == null)
            {
                CloseMe();
                return;
            }

            if (PaymentMetaData.CurrentStep == GlobalPaymentsUKPaymentStep.SignatureVerifiction)
            {
                PaymentMetaData.SignatureVerified = false;
                // On No during the signature step, the form stays open. It closes when the
                // Reversal response is handled in _host_MessageRecieved; as on the timeout, the
                // timer and both buttons are disabled so no second reversal or early close follows.
                var reversal = new GlobalPaymentsUKReversalRequest(PaymentMetaData.Receipt.MetaData.TransactionNumber, _loginInfo.EPosNumber);
                _host.SendMessage(reversal.GetString());
                _timerSignatureVerifications.Enabled = false;
                btnNo.Enabled = false;
                btnYes.Enabled = false;
            }
            else if (PaymentMetaData.CurrentStep == GlobalPaymentsUKPaymentStep.CardHolderCopyPrompt)
            {
                // No at the cardholder-copy prompt closes without printing; the payment outcome is
                // unchanged.
                CloseMe();
                return;
            }
        }
    }
}
