/*
 * Drives an Ocius payment terminal over TCP by sending comma-separated text records and turning
 * its replies into the Device events. Login, Logout and RequestCustomCommand each open a
 * connection, send one record and close it again on the calling thread; Login and Logout first
 * block until one reply byte arrives. RequestPayment and RequestToken send a transaction record,
 * wait for one byte, then hand over to a Windows Forms timer that polls every 500 ms for a cancel
 * request, the deadline or the full reply line, which it parses by 1-based field number into
 * payment, refusal, token or error events. The _socket field is also the busy marker: each
 * operation refuses to start while it is non-null, and the success, error, cancel and timeout
 * paths set it back to null. The timer's ticks come through the Windows message loop, so the
 * thread that starts it must keep pumping messages.
 */
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared.Extensions;
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Driver file with native Ocius specific code.
    /// </summary>
    public class DriverOcius : Devices.Ocius, Interfaces.IDriver
    {
        /// <summary>
        /// Used both to join outgoing records and, as a single char, to split replies;
        /// Convert.ToChar on it needs a string of exactly one character.
        /// </summary>
        private const String SEPERATOR = ",";
        private const String RECORDTYPE_TRANSACTION = "T";
        private const String RECORDTYPE_LOGIN2 = "L2";
        private const String RECORDTYPE_LOGOUT = "O";
        private const Int32 LENGTH_MERCHANT_ACCOUNT_NUMBER = 3;
        private const String TRANSACTIONTYPE_PURCHASE = "01";
        private const String TRANSACTIONTYPE_REFUND = "02";
        /// <summary>
        /// Bit flags for the transaction modifier field. Each has its own bit, so GetFieldModifier
        /// can add them and get the same result as OR-ing them.
        /// </summary>
        private const Int32 MODIFIER_NONE = 0x00;
        private const Int32 MODIFIER_OFFLINE = 0x02;
        private const Int32 MODIFIER_FORCE_ONLINE = 0x04;
        private const Int32 MODIFIER_CNP = 0x1000;
        private const Int32 MODIFIER_AUTH_ONLY = 0x10;
        private const Int32 MODIFIER_CONTINUOUS_AUTHORITY = 0x20;
        private const Int32 MODIFIER_RECOVERED_TRANSACTION = 0x40;
        private const Int32 MODIFIER_ALLOW_ZERO_VALUE = 0x80;
        private const Int32 MODIFIER_UNATTENDED_DEVICE = 0x100;
        private const Int32 MODIFIER_ELECTRONIC_COMMERCE = 0x200;
        private const Int32 MODIFIER_CNP_BETTING = 0x800;
        private const Int32 MAXLENGTH_MERCHANT_REFERENCE_NUMBER = 25;
        private const String LOGOUT_OPTIONS = "0";
        private const String NEWLINE = "\r\n";
        /// <summary>
        /// Size of the reply buffer in bytes; a reply is read until its line feed or until this
        /// many bytes have arrived.
        /// </summary>
        private const Int32 BUFFER_SIZE = 16384;
        /// <summary>
        /// Poll interval of the payment timer in milliseconds.
        /// </summary>
        private const Int32 TIMER_TICK = 500;
        /// <summary>
        /// Non-null while an operation owns the connection; Login, Logout, RequestPayment,
        /// RequestToken and RequestCustomCommand all refuse to start while it is set.
        /// </summary>
        private Socket _socket;
        /// <summary>
        /// Polls for the transaction reply; started only by RequestPayment after the first byte
        /// arrives, and stopped again before the reply is handled or on cancel, timeout or error.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Deadline for the reply, set to Timeout seconds after the first byte of the payment
        /// conversation arrives; only checked when Timeout is not 0.
        /// </summary>
        private DateTime _timeoutTime;
        /// <summary>
        /// Set by CancelPayment and read on the next timer tick; cleared at the start of each
        /// RequestPayment and when a cancel is handled.
        /// </summary>
        private Boolean _cancelCurrentPayment;
        ///<summary>Override from Device base class.</summary>
        public override event PaymentProcessedHandler OnPaymentProcessed;
        ///<summary>Override from Device base class.</summary>
        public override event PaymentRefusedHandler OnPaymentRefused;
        ///<summary>Override from Device base class.</summary>
        public override event PaymentErrorHandler OnPaymentError;
        ///<summary>Override from Device base class.</summary>
        public override event PaymentCancelledHandler OnPaymentCancelled;
        ///<summary>Override from Device base class.</summary>
        public override event TokenGeneratedHandler OnTokenGenerated;
        ///<summary>Override from Device base class.</summary>
        public override event TokenRefusedHandler OnTokenRefused;
        ///<summary>Override from Device base class.</summary>
        public override event CustomCommandCallBackHandler OnCustomCommandCallBack;
        ///<summary>Override from Device base class.</summary>
        public override event SavePaymentDataHandler OnSavePaymentData;
        /// <summary>
        /// Only used to timestamp log lines.
        /// </summary>
        private DateTime _currentTime;
        /// <summary>
        /// Refund flag and merchant reference of the payment in progress. It is set before the
        /// record is sent, read by the timer tick to fill the save-payment event, and cleared there
        /// or by closeConnection.
        /// </summary>
        private CurrentPaymentModel _currentPayment;

        /// <summary>
        /// Construtor of the DriverOcius.
        /// </summary>
        public DriverOcius() : base()
        {
            // Created disabled here; its Interval is set and it is started only in RequestPayment.
            this._timer = new System.Windows.Forms.Timer();
            this._timer.Tick += _timer_Tick;
            this._timer.Enabled = false;
        }

        /// <summary>
        /// Method to get the friendly name of the driver.
        /// </summary>
        /// <returns></returns>
        public override String ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_OCIUS;
        }

        /// <summary>
        /// Method to get the device details (the properties separated by a new line).
        /// </summary>
        /// <returns></returns>
        public override String GetDeviceDetails()
        {
            // Fills the two placeholders in the details template with the configured address and
            // port.
            return Strings.DETAILS_OCIUS.Replace("<IpAddress>", this.IpAddress).Replace("<IpPort>", this.IpPort.ToString());
        }

        /// <summary>
        /// Method to get the device description (the most important settings) 
        /// used in the setting management of the applications.
        /// </summary>
        /// <returns></returns>
        public override String GetDeviceDescription()
        {
            return this.IpAddress;
        }

        /// <summary>
        /// Method DeviceInitialize.
        /// Triggered before the device is used to check if it's available.
        /// </summary>
        public void DeviceInitialize() { }
        /// <summary>
        /// Method DeviceTerminate.
        /// Triggered when all operations are being done and the device no longer needs to be active.
        /// </summary>
        public void DeviceTerminate() { }


        /// <summary>
        /// Releases the busy marker: forgets the current payment, shuts down and disconnects the
        /// socket if it is still connected, then drops the reference. An unconnected socket is only
        /// dropped.
        /// </summary>
        private void closeConnection()
        {
            this._currentPayment = null;

            if (this._socket != null)
            {
                if (this._socket.Connected)
                {
                    this._socket.Shutdown(SocketShutdown.Both);
                    this._socket.Disconnect(false);
                }
                this._socket = null;
            }
        }

        /// <summary>
        /// Login method.
        /// </summary>
        /// <param name="userId">The user Id.</param>
        /// <param name="password">The corresponding password.</param>
        /// <param name="options">Optional  (Not yet available).</param>
        public override void Login(String userId, String password, String options)
        {
            // Another operation still owns the connection, so this login is reported as a payment
            // error and not sent.
            if (this._socket != null)
            {
                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, "Socket already in use"));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Socket already in use. Login");
                return;
            }

            try
            {
                // A new IPv4 TCP connection is opened for this single login and closed again
                // below.
                this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this._socket.Connect(this.IpAddress, this.IpPort);
                // Set after Connect, so the connect attempt itself uses the operating system's own
                // timeout.
                this._socket.ReceiveTimeout = this.Timeout * 1000;

                String loginRecord = createLoginRecord(userId, password, options);

                this._currentTime = DateTime.Now;
                // The record is built a second time with the password replaced by asterisks, so
                // the log never holds the real password while the real record is sent.
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Login > " + createLoginRecord(userId, "*****", options));

                // Send login data
                Byte[] bytesToSend = System.Text.Encoding.ASCII.GetBytes(loginRecord);
                // Encoding.ASCII replaces any character outside ASCII with '?', so such characters
                // in the user id, password or options reach the terminal as '?'.
                this._socket.Send(bytesToSend);

                // Wait for answer (pass or not pass). We don't care what we receive.
                Byte[] dataReceivedAsBytes = new Byte[1];
                // This blocks until at least one byte arrives, the connection fails or Timeout
                // seconds pass (0 waits without limit). The content of that byte is ignored; only
                // its arrival is waited for.
                this._socket.Receive(dataReceivedAsBytes, 1, SocketFlags.None);

                // Closes the connection in order and clears the busy marker so the next operation
                // can start.
                this._socket.Shutdown(SocketShutdown.Both);
                this._socket.Disconnect(false);
                this._socket = null;
            }
            catch (Exception ex)
            {
                // Any failure in connect, send or receive (including a receive timeout) ends here;
                // the connection is released first, so a later call is not blocked by a stale
                // socket.
                this.closeConnection();
                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, ex.Message));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Connection Exception (Login): " + ex.Message);
            }
        }

        /// <summary>
        /// Logout method.
        /// </summary>
        public override void Logout()
        {
            // Same busy check as Login; a logout while another operation runs is reported and
            // skipped.
            if (this._socket != null)
            {
                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, "Socket already in use"));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Socket already in use. Logout");

                return;
            }

            try
            {
                this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this._socket.Connect(this.IpAddress, this.IpPort);
                this._socket.ReceiveTimeout = this.Timeout * 1000;

                // Produces the fixed record "O,0" followed by CR LF.
                String logoutRecord = createLogoutRecord();

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". LogOut > " + logoutRecord);


                // Send logout data.
                Byte[] bytesToSend = System.Text.Encoding.ASCII.GetBytes(logoutRecord);
                this._socket.Send(bytesToSend);

                // Wait for answer (pass or not pass). We don't care what we received.
                Byte[] dataReceivedAsBytes = new Byte[1];
                // Blocks until one byte arrives or the receive timeout expires; a timeout throws
                // and is handled by the catch below.
                this._socket.Receive(dataReceivedAsBytes, 1, SocketFlags.None);

                this._socket.Shutdown(SocketShutdown.Both);
                this._socket.Disconnect(false);
                this._socket = null;
            }
            catch (Exception ex)
            {
                // Releases the connection before reporting, so the busy marker is cleared even
                // when the logout fails.
                this.closeConnection();
                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, ex.Message));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Connection Exception (Logout): " + ex.Message);
            }
        }

        /// <summary>
        /// Cancel payment method.
        /// </summary>
        public override void CancelPayment()
        {
            // Only raises a flag. It is acted on by the next timer tick while a payment waits for
            // its reply; cancelling closes the local connection and raises OnPaymentCancelled, and
            // no record is sent to the terminal.
            this._cancelCurrentPayment = true;
        }

        /// <summary>
        /// Request payment method.
        /// </summary>
        /// <param name="merchantAccountNumber">Always value in the range 001 to 999.</param>
        /// <param name="merchantReference">String of digits that uniquely identifies a processed, refunded, pre Auth Authorisation or ﬁnal 
        /// payment Authorisation transaction.  The merchant reference identiﬁer reference cannot be longer than 25 digits.</param>
        /// <param name="amount">Transaction amount.</param>
        /// <param name="cashbackAmount">Cashback amount</param>
        /// <param name="refund">Indicates if this request is refund.</param>
        public override void RequestPayment(String merchantAccountNumber, String merchantReference, Decimal amount, Decimal cashbackAmount, Boolean refund)
        {
            // Plain payment: forwards with every modifier flag false, an empty account id and no
            // account-on-file registration.
            this.RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, String.Empty, RegisterAccountOnFileRequest.No);
        }

        /// <summary>
        /// Request payment method.
        /// </summary>
        /// <param name="merchantAccountNumber">Always value in the range 001 to 999.</param>
        /// <param name="merchantReference">String of digits that uniquely identifies a processed, refunded, pre Auth Authorisation or ﬁnal 
        /// payment Authorisation transaction.  The merchant reference identiﬁer reference cannot be longer than 25 digits.</param>
        /// <param name="amount">Transaction amount.</param>
        /// <param name="cashbackAmount">Cashback amount</param>
        /// <param name="refund">Indicates if this request is refund.</param>
        /// <param name="offline">Offline.</param>
        /// <param name="forceOnline">Force online.</param>
        /// <param name="cardholderNotPresent">Cardholder not present.</param>
        /// <param name="authoriseOnly">Authorise only.</param>
        /// <param name="continuousAuthority">Continuous authority.</param>
        /// <param name="recoveredTransaction">Recovered transaction.</param>
        /// <param name="allowZeroValuePreAuth">Allow zero value pre auth.</param>
        /// <param name="unattendedDevice">Unnattended device.</param>
        /// <param name="electronicCommerce">Electronic commerce.</param>
        /// <param name="cnpBetting">CNP betting.</param>
        /// <param name="accountId">Account Id.</param>
        /// <param name="cardType">Card type for the account.</param>
        public override void RequestPayment(String merchantAccountNumber, String merchantReference, Decimal amount, Decimal cashbackAmount, Boolean refund,
            Boolean offline, Boolean forceOnline, Boolean cardholderNotPresent, Boolean authoriseOnly, Boolean continuousAuthority, Boolean recoveredTransaction,
            Boolean allowZeroValuePreAuth, Boolean unattendedDevice, Boolean electronicCommerce, Boolean cnpBetting, String accountId, PinpadCardType cardType)
        {
            // Forwards to the overload that takes a registration request, passing No.
            this.RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline, forceOnline, cardholderNotPresent,
                authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce, cnpBetting, accountId, RegisterAccountOnFileRequest.No);
        }

        /// <summary>
        /// Runs the first, blocking half of a payment: connect, send the transaction record, wait
        /// for one byte, then start the timer. The reply itself is handled later in _timer_Tick on
        /// a timer tick, so this method returns before the outcome is known and the result arrives
        /// only as an event.
        /// </summary>
        public void RequestPayment(String merchantAccountNumber, String merchantReference, Decimal amount, Decimal cashbackAmount, Boolean refund,
            Boolean offline, Boolean forceOnline, Boolean cardholderNotPresent, Boolean authoriseOnly, Boolean continuousAuthority, Boolean recoveredTransaction,
            Boolean allowZeroValuePreAuth, Boolean unattendedDevice, Boolean electronicCommerce, Boolean cnpBetting, String accountId, RegisterAccountOnFileRequest registerAccountOnFile)
        {
            // A payment already waiting for its reply still holds the socket, so a second request
            // is rejected here without touching the running one.
            if (this._socket != null)
            {
                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, "Socket already in use"));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Soclet already in use. Payment Request");
                return;
            }

            // A cancel received while no payment was running does not carry over to this one.
            this._cancelCurrentPayment = false;

            try
            {
                this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this._socket.Connect(this.IpAddress, this.IpPort);
                this._socket.ReceiveTimeout = this.Timeout * 1000;

                // Remembered before sending so the timer tick can report whether this was a refund
                // and which reference was requested, even if the reply carries a different
                // reference.
                _currentPayment = new CurrentPaymentModel
                {
                    IsRefund = refund,
                    MerchantReference = merchantReference
                };

                // Builds the record; a null merchant reference throws inside it and is reported
                // through the catch below.
                String transactionRecord = this.createTransactionRecord(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline,
                    forceOnline, cardholderNotPresent, authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice,
                    electronicCommerce, cnpBetting, accountId, registerAccountOnFile);

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Send Transaction > " + transactionRecord);

                // Send transaction data.
                Byte[] bytesToSend = System.Text.Encoding.ASCII.GetBytes(transactionRecord);
                this._socket.Send(bytesToSend);

                // Wait for answer (pass or not pass). We don't care what we receive.
                Byte[] dataReceivedAsBytes = new Byte[1];
                // Blocks the calling thread until the terminal sends its first byte; its content
                // is ignored and only its arrival matters.
                this._socket.Receive(dataReceivedAsBytes, 1, SocketFlags.None);

                // The deadline counts from now, after the first byte, not from the start of the
                // request. Example: Timeout 60 gives a deadline 60 s later, noticed on the first
                // tick after it, up to 500 ms late.
                this._timeoutTime = DateTime.Now.AddSeconds(this.Timeout);

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Timeout Time > " + this._timeoutTime.ToLongTimeString());


                // From here the reply is awaited without blocking; each tick checks cancel,
                // deadline and incoming data in that order.
                this._timer.Interval = DriverOcius.TIMER_TICK;
                this._timer.Start();

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Timer Start (Send Transacton)");

            }
            catch (Exception ex)
            {
                // Stops the timer in case it was already started, then frees the socket so the
                // next request can run.
                this._timer.Stop();
                this.closeConnection();
                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, ex.Message));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Payment Request Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// RequestToken method.
        /// </summary>
        /// <param name="merchantAccountNumber">Always value in the range 001 to 999.</param>
        /// <param name="merchantReference">String of digits that uniquely identifies a processed, refunded, pre Auth Authorisation or ﬁnal 
        /// payment Authorisation transaction.  The merchant reference identiﬁer reference cannot be longer than 25 digits.</param>
        /// <param name="customerNotPresent">Customer not present.</param>
        public override void RequestToken(String merchantAccountNumber, String merchantReference, String accountId, Boolean customerNotPresent)
        {
            // Checked here so a busy driver logs a token request; RequestPayment repeats the same
            // check.
            if (this._socket != null)
            {
                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, "Socket already in use"));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Socket already in use. Token Request");
                return;
            }

            // A token request is sent as a zero-value purchase with only the
            // cardholder-not-present flag taken from the caller and the registration field asking
            // for a new account token.
            this.RequestPayment(merchantAccountNumber, merchantReference, 0.00m, 0.00m, false, false, false, customerNotPresent, false, false,
                false, false, false, false, false, accountId, RegisterAccountOnFileRequest.CreateNewAcountInformationToken);
        }

        /// <summary>
        /// Each tick runs on the UI thread. Cancel is checked before the deadline and before
        /// incoming data, so a pending cancel wins even when the reply is already waiting on the
        /// socket.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            // Cancel current payment?
            if (this._cancelCurrentPayment)
            {
                // Stops polling and releases the connection before raising the event, so a handler
                // can start a new payment at once.
                this._timer.Stop();
                this._cancelCurrentPayment = false;
                this.closeConnection();

                if (this.OnPaymentCancelled != null)
                {
                    this.OnPaymentCancelled(this, new PaymentCancelledEventArgs(this, "Cancelled"));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Payment Cancelled. Timer Tick");

                return;
            }

            // Timeout of payment occured? If there is no timeout set. Timeout will be equal to 0.
            if (this._timeoutTime < DateTime.Now && this.Timeout != 0)
            {
                // Only reached when Timeout is not 0. The connection is closed and the payment
                // reported as an error with the text "Timeout".
                this._timer.Stop();
                this.closeConnection();

                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, "Timeout"));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Payment Timout: Timeout Time: " + this._timeoutTime.ToLongTimeString());

                return;
            }

            try
            {
                // Nothing waiting means nothing to do on this tick; the timer keeps running. A
                // null socket here throws and is reported by the catch below.
                if (this._socket.Available > 0)
                {
                    // Stopped before the blocking reads so no further tick runs while this reply
                    // is read and parsed.
                    this._timer.Stop();

                    Byte[] dataReceivedAsBytes = new Byte[DriverOcius.BUFFER_SIZE];
                    // A reply that arrives in several TCP segments is read on until its closing line
                    // feed. A reply longer than 16384 bytes is only partly parsed here.
                    Int32 bytesReceived = this._socket.Receive(dataReceivedAsBytes, DriverOcius.BUFFER_SIZE, SocketFlags.None);
                    // The loop stops when the last byte read is a line feed (10), the buffer is
                    // full, or a read returns 0 because the peer closed. Each blocking read
                    // honours ReceiveTimeout; a timeout throws into the catch below.
                    Int32 moreBytes = bytesReceived;
                    while (moreBytes > 0 && bytesReceived < DriverOcius.BUFFER_SIZE && dataReceivedAsBytes[bytesReceived - 1] != 10)
                    {
                        moreBytes = this._socket.Receive(dataReceivedAsBytes, bytesReceived, DriverOcius.BUFFER_SIZE - bytesReceived, SocketFlags.None);
                        bytesReceived += moreBytes;
                    }


                    this._currentTime = DateTime.Now;
                    // Logs the whole buffer, including the unused zero bytes after the reply.
                    this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Data Received: " + System.Text.Encoding.UTF8.GetString(dataReceivedAsBytes, 0, DriverOcius.BUFFER_SIZE));

                    // Discard this data and wait for the next one to come.
                    if (dataReceivedAsBytes[0] == 13 && dataReceivedAsBytes[1] == 10 && dataReceivedAsBytes[2] == 0)
                    {
                        // Discard the data.

                        this._currentTime = DateTime.Now;
                        this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Timer Start (Discard Data)");

                        // A reply that is only CR LF is skipped: the buffer is fresh, so byte 2 is
                        // 0 when exactly two bytes arrived. Polling restarts with the same
                        // deadline and the socket stays open.
                        this._timer.Start();
                        return;
                    }

                    // A real reply ends the conversation, so the socket is closed and the busy
                    // marker cleared before the reply is parsed; a parse error after this point
                    // still raises OnPaymentError.
                    this._socket.Shutdown(SocketShutdown.Both);
                    this._socket.Close();
                    this._socket = null;

                    // Trim the '\0' appendings.
                    String dataReceivedAsString = System.Text.Encoding.ASCII.GetString(dataReceivedAsBytes);
                    if (dataReceivedAsString.Contains(Convert.ToString(Convert.ToChar(0))))
                    {
                        // Cuts the text at the first zero byte, which drops the unused part of the
                        // buffer after the reply.
                        dataReceivedAsString = dataReceivedAsString.Substring(0, dataReceivedAsString.IndexOf(Convert.ToChar(0)));
                    }

                    // Remove unnecessary data. 
                    dataReceivedAsString = dataReceivedAsString.Replace(Convert.ToString(Convert.ToChar(6)), String.Empty);

                    this._currentTime = DateTime.Now;
                    this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Transaction Response >  " + dataReceivedAsString);

                    // Reply fields are counted from 1: field 1 holds the numeric result code,
                    // fields 3 to 16 the amounts, card and transaction details, and field 18 the
                    // response code. A missing field or a non-numeric code throws and is reported
                    // as a payment error.
                    OciusTransactionResult transactionResult = (OciusTransactionResult)Convert.ToInt32((this.GetTransactionOutputField(dataReceivedAsString, 1)).Trim());
                    Decimal amount = this.GetTransactionOutputField_Decimal(dataReceivedAsString, 3);
                    Decimal cashbackAmount = this.GetTransactionOutputField_Decimal(dataReceivedAsString, 4);
                    Decimal gratuityAmount = this.GetTransactionOutputField_Decimal(dataReceivedAsString, 5);
                    String cardToken = this.GetTransactionOutputField(dataReceivedAsString, 6);
                    String cardSchemeName = this.GetTransactionOutputField(dataReceivedAsString, 7);
                    String cardSchemeId = this.GetTransactionOutputField(dataReceivedAsString, 8);
                    String merchantAccountNumber = this.GetTransactionOutputField(dataReceivedAsString, 9);
                    // Field 10 is parsed as yyyyMMddHHmmss; empty gives DateTime.MinValue.
                    DateTime transactionDateTime = this.ConvertTransactionDateTime(this.GetTransactionOutputField(dataReceivedAsString, 10));
                    String rrn = this.GetTransactionOutputField(dataReceivedAsString, 11);
                    String merchantReference = this.GetTransactionOutputField(dataReceivedAsString, 12);
                    String maskedPan = this.GetTransactionOutputField(dataReceivedAsString, 13);
                    Decimal totalAmount = this.GetTransactionOutputField_Decimal(dataReceivedAsString, 14);
                    String cardPosition = this.GetTransactionOutputField(dataReceivedAsString, 15);
                    String authCode = this.GetTransactionOutputField(dataReceivedAsString, 16);
                    String responseCode = this.GetTransactionOutputField(dataReceivedAsString, 18);
                    // Field 19 and later are read with the tolerant lookup, so a shorter reply
                    // yields empty strings there instead of failing.
                    String textResponse = this.GetTransactionOutputFieldIfExists(dataReceivedAsString, 19);


                    // The local time at which the reply was parsed; this, not the terminal's field
                    // 10 time, is passed to the save-payment event.
                    DateTime saveCreationDate = DateTime.Now;

                    // Field 27 tells whether an account token was created and whether the
                    // transaction was approved; it decides which events follow.
                    RegisterAccountOnFileResult tokenGenerated = this.ConvertTransactionRegisterOnFileResult(dataReceivedAsString);

                    // Field 28 is passed to OnTokenGenerated; it is empty when the reply has fewer
                    // than 28 fields.
                    String tokenAsString = this.GetTransactionOutputFieldIfExists(dataReceivedAsString, 28);

                    // These two registration results are treated as an ordinary payment; whether
                    // it counts as approved then depends only on the field 1 result code. Any
                    // registration result not matched by one of the three branches raises no
                    // event.
                    if (tokenGenerated == RegisterAccountOnFileResult.TokenOfAccountGeneratedAndTransactionAcceptedAndApproved ||
                        tokenGenerated == RegisterAccountOnFileResult.TransactionAcceptedAndApproved_NoTokenGenerated)
                    {

                        // No tokenization.

                        var isSuccesful = (transactionResult == OciusTransactionResult.TransactionApproved);

                        //Add payment data to storage - Payment Repository
                        if (this._currentPayment != null)
                        {
                            // The refund flag and merchant reference come from the request held in
                            // _currentPayment, not from the reply.
                            var transactionType = this._currentPayment.IsRefund ? "REFUND" : "PURCHASE";
                            var merchantReferenceString = this._currentPayment.MerchantReference;
                            // The requested reference fills the transaction id, order id and
                            // merchant reference slots; the reply's field 12 reference goes into
                            // the terminal id slot. The save event is raised before the processed
                            // or refused event.
                            RaiseSavePaymentDataEvent(saveCreationDate, merchantReferenceString, merchantReferenceString, isSuccesful, amount, authCode ?? "", "",
                                transactionType, false, merchantReferenceString, merchantReference);

                            // Cleared so a later reply cannot save the same payment again.
                            _currentPayment = null;
                        }

                        if (isSuccesful)
                        {
                            if (this.OnPaymentProcessed != null)
                            {
                                // Only raised when field 1 equals TransactionApproved; every other
                                // code goes to OnPaymentRefused with that code.
                                this.OnPaymentProcessed(this, new PaymentProcessedEventArgs(this, amount, cashbackAmount, gratuityAmount,
                                            cardSchemeName, cardSchemeId, merchantAccountNumber, transactionDateTime, rrn, merchantReference, maskedPan,
                                            totalAmount, cardPosition, authCode, responseCode, textResponse));
                            }

                            this._currentTime = DateTime.Now;
                            this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Transaction Payment Completed");
                        }
                        else
                        {
                            if (this.OnPaymentRefused != null)
                            {
                                this.OnPaymentRefused(this, new PaymentRefusedEventArgs(this, transactionResult, amount, cashbackAmount, gratuityAmount,
                                            cardSchemeName, cardSchemeId, merchantAccountNumber, transactionDateTime, rrn, merchantReference, maskedPan,
                                            totalAmount, cardPosition, authCode, responseCode, textResponse, ""));
                            }
                            this._currentTime = DateTime.Now;
                            this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Transaction Payment Refused");
                        }
                    }
                    else if (tokenGenerated == RegisterAccountOnFileResult.TokenOfAccountGeneratedAndTransactionRefused)
                    {
                        // Token successfully generated.
                        if (this.OnTokenGenerated != null)
                        {
                            // Raised for a token created with a refused transaction; the log line
                            // is only written when a handler is attached.
                            this.OnTokenGenerated(this, new TokenGeneratedEventArgs(this, cardToken, cardSchemeName, cardSchemeId, merchantAccountNumber,
                                transactionDateTime, rrn, merchantReference, maskedPan, totalAmount, cardPosition, authCode, responseCode, textResponse, tokenAsString));

                            this._currentTime = DateTime.Now;
                            this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Token Generation Successful");
                        }
                    }
                    else if (tokenGenerated == RegisterAccountOnFileResult.TokenOfAccountNotGeneratedAndTransactionRefused)
                    {
                        // Token failed.
                        if (this.OnTokenRefused != null)
                        {
                            // Raised for a refused transaction where no token was created; as
                            // above, nothing is logged without a handler.
                            this.OnTokenRefused(this, new TokenRefusedEventArgs(this, transactionResult, cardToken, cardSchemeName, cardSchemeId,
                                merchantAccountNumber, transactionDateTime, rrn, merchantReference, maskedPan, totalAmount, cardPosition, authCode, responseCode,
                                textResponse, ""));

                            this._currentTime = DateTime.Now;
                            this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Token Generation Failed (" + tokenGenerated.ToString() + ")");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or parsing ends the payment: polling stops, the
                // connection is released and the message goes to OnPaymentError.
                this._timer.Stop();
                this.closeConnection();
                if (this.OnPaymentError != null)
                {
                    this.OnPaymentError(this, new PaymentErrorEventArgs(this, ex.Message));
                }

                this._currentTime = DateTime.Now;
                this.AddLog(this._currentTime.ToShortDateString() + " " + this._currentTime.ToLongTimeString() + ". Transaction Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads field 27 of the reply; a missing or empty field becomes "0", so the result is the
        /// enum member with value 0. Text that is not a number throws a FormatException, which the
        /// timer tick reports as a payment error.
        /// </summary>
        private RegisterAccountOnFileResult ConvertTransactionRegisterOnFileResult(String transactionOutputRecord)
        {
            String temp = this.GetTransactionOutputFieldIfExists(transactionOutputRecord, 27);
            temp = (temp == String.Empty ? "0" : temp.Trim());

            return (RegisterAccountOnFileResult)Convert.ToInt32(temp);
        }

        // Communication related methods.
        private String createLoginRecord(String userId, String password, String options)
        {
            // Produces "L2,<userId>,<password>,<options>" followed by CR LF; null parts become
            // empty strings in the concatenation.
            return String.Empty +
                RECORDTYPE_LOGIN2 + SEPERATOR +
                userId + SEPERATOR +
                password + SEPERATOR +
                options +
                NEWLINE;
        }

        private String createLogoutRecord()
        {
            // Produces "O,0" followed by CR LF.
            return String.Empty +
                RECORDTYPE_LOGOUT + SEPERATOR +
                LOGOUT_OPTIONS +
                NEWLINE;
        }

        private String createTransactionRecord(String merchantAccountNumber, String merchantReferenceNumber, Decimal amount, Decimal cashbackAmount, Boolean refund,
            Boolean offline, Boolean forceOnline, Boolean cardholderNotPresent, Boolean authoriseOnly, Boolean continuousAuthority, Boolean recoveredTransaction,
            Boolean allowZeroValuePreAuth, Boolean unattendedDevice, Boolean electronicCommerce, Boolean cnpBetting, String accountId, RegisterAccountOnFileRequest registerAccountOnFile)
        {
            // Builds a 28-field record: 1 "T", 2 empty, 3 "01" purchase or "02" refund, 4 the
            // four-digit hex modifier, 11 the amount, 23 the merchant reference, 24 the account
            // id, 27 the registration request as its integer value; every other field is empty and
            // a trailing comma before CR LF leaves field 28 empty. Example: a plain purchase of
            // 12.50m starts "T,,01,0000,,,,,,,12.50,".
            String transactionResult = String.Empty;
            transactionResult += RECORDTYPE_TRANSACTION;
            transactionResult += SEPERATOR;
            transactionResult += String.Empty;
            transactionResult += SEPERATOR;
            if (refund)
            {
                transactionResult += DriverOcius.TRANSACTIONTYPE_REFUND;
            }
            else
            {
                transactionResult += DriverOcius.TRANSACTIONTYPE_PURCHASE;
            }
            transactionResult += SEPERATOR;
            transactionResult += this.GetFieldModifier(offline, forceOnline, cardholderNotPresent, authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce, cnpBetting);
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            // The amount is formatted with the invariant culture, so a decimal comma never adds a
            // field separator to the record.
            transactionResult += this.GetFieldValue(amount);
            transactionResult += SEPERATOR;
            transactionResult += String.Empty;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            // References longer than 25 characters keep only their first 25; shorter ones are sent
            // unchanged.
            if (merchantReferenceNumber.Length > DriverOcius.MAXLENGTH_MERCHANT_REFERENCE_NUMBER)
            {
                merchantReferenceNumber = merchantReferenceNumber.Substring(0, DriverOcius.MAXLENGTH_MERCHANT_REFERENCE_NUMBER);
            }
            transactionResult += merchantReferenceNumber;
            transactionResult += SEPERATOR;
            transactionResult += accountId;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += SEPERATOR;
            transactionResult += ((Int32)registerAccountOnFile).ToString();
            transactionResult += SEPERATOR;
            transactionResult += DriverOcius.NEWLINE;

            return transactionResult;
        }

        /// <summary>
        /// Adds one bit per true flag and returns the sum as upper-case hex padded to four digits.
        /// Example: offline alone gives 0x2, "2", padded to "0002"; cardholder-not-present plus
        /// electronic commerce gives 0x1000 + 0x200 = "1200". With all ten flags set the sum is
        /// 0x1BF6, so the result is always exactly four digits.
        /// </summary>
        private String GetFieldModifier(Boolean offline, Boolean forceOnline, Boolean cnp, Boolean authoriseOnly, Boolean continuousAuthority,
            Boolean recoveredTransaction, Boolean allowZeroValue, Boolean unattendedDevice, Boolean electronicCommerce, Boolean cnpBetting)
        {
            Int32 modifierAsInt32 = 0;

            if (offline)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_OFFLINE;
            }
            if (forceOnline)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_FORCE_ONLINE;
            }
            if (cnp)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_CNP;
            }
            if (authoriseOnly)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_AUTH_ONLY;
            }
            if (continuousAuthority)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_CONTINUOUS_AUTHORITY;
            }
            if (recoveredTransaction)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_RECOVERED_TRANSACTION;
            }
            if (allowZeroValue)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_ALLOW_ZERO_VALUE;
            }
            if (unattendedDevice)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_UNATTENDED_DEVICE;
            }
            if (electronicCommerce)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_ELECTRONIC_COMMERCE;
            }
            if (cnpBetting)
            {
                modifierAsInt32 += DriverOcius.MODIFIER_CNP_BETTING;
            }

            String hexResult = modifierAsInt32.ToString("X");
            if (hexResult.Length < 4)
            {
                hexResult = new String('0', 4 - hexResult.Length) + hexResult;
            }
            return hexResult;
        }

        private String GetFieldValue(Decimal amount)
        {
            // Decimal keeps its scale when printed: 12.5m gives "12.5", 12.50m gives "12.50",
            // 0.00m gives "0.00".
            return amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private String GetTransactionOutputField(String transactionOutputRecord, Int32 fieldNumber)
        {
            // CR and LF are removed anywhere in the record before splitting, so the line end does
            // not stick to the last field.
            transactionOutputRecord = transactionOutputRecord.Replace("\n", String.Empty);
            transactionOutputRecord = transactionOutputRecord.Replace("\r", String.Empty);
            // fieldNumber is 1-based; a number beyond the field count throws
            // IndexOutOfRangeException, which callers leave to the timer tick's catch.
            return transactionOutputRecord.Split(System.Convert.ToChar(DriverOcius.SEPERATOR))[fieldNumber - 1];
        }

        private String GetTransactionOutputFieldIfExists(String transactionOutputRecord, Int32 fieldNumber)
        {
            transactionOutputRecord = transactionOutputRecord.Replace("\n", String.Empty);
            transactionOutputRecord = transactionOutputRecord.Replace("\r", String.Empty);

            String[] result = transactionOutputRecord.Split(System.Convert.ToChar(DriverOcius.SEPERATOR));

            // Unlike GetTransactionOutputField, a field past the end yields an empty string.
            // Example: a reply of 19 fields asked for field 27 returns "".
            if (fieldNumber > result.Length)
            {
                return String.Empty;
            }

            return result[fieldNumber - 1];
        }

        /// <summary>
        /// An empty field becomes 0; any other text is parsed with the invariant culture (decimal point).
        /// </summary>
        private Decimal GetTransactionOutputField_Decimal(String transactionOutputRecord, Int32 fieldNumber)
        {
            String transactionOutputField = this.GetTransactionOutputField(transactionOutputRecord, fieldNumber);
            if (transactionOutputField == String.Empty)
                return 0.0m;
            // Text that is not a number throws a FormatException, caught by the timer tick and
            // reported as a payment error.
            return Convert.ToDecimal(transactionOutputField, System.Globalization.CultureInfo.InvariantCulture);
        }

        private DateTime ConvertTransactionDateTime(String transactionDateTime)
        {
            if (transactionDateTime == String.Empty)
            {
                return DateTime.MinValue;
            }

            // Expects at least 14 digits laid out as year (4), month, day, hour, minute, second (2
            // each); shorter text throws ArgumentOutOfRangeException from Substring.
            String year = transactionDateTime.Substring(0, 4);
            String month = transactionDateTime.Substring(4, 2);
            String day = transactionDateTime.Substring(6, 2);
            String hour = transactionDateTime.Substring(8, 2);
            String minute = transactionDateTime.Substring(10, 2);
            String second = transactionDateTime.Substring(12, 2);

            Int32 nYear = Convert.ToInt32(year);
            Int32 nMonth = Convert.ToInt32(month);
            Int32 nDay = Convert.ToInt32(day);

            Int32 nHour = Convert.ToInt32(hour);
            Int32 nMinute = Convert.ToInt32(minute);
            Int32 nSecond = Convert.ToInt32(second);

            // Out-of-range parts, such as month 13, make the DateTime constructor throw.
            return new DateTime(nYear, nMonth, nDay, nHour, nMinute, nSecond);
        }

        /// <summary>
        /// Add a message to the logfile.
        /// </summary>
        /// <param name="message">The message that needs to be added to the logfile.</param>
        public void AddLog(String message)
        {
            // An empty log file name turns logging off; the check compares only with the empty
            // string.
            if (this.Logfile == String.Empty)
            {
                return;
            }

            // Any failure to open or write the file is swallowed, so a logging problem does not
            // turn into a payment error.
            try
            {
                // Create an instance of StreamWriter to write text to a file.
                StreamWriter writer = File.AppendText(this.Logfile);
                // Add some text to the file.
                writer.WriteLine(message);
                // Close the stream.
                writer.Close();
                writer.Dispose();
            }
            catch
            { }
        }
        /// <summary>
        /// Method to start a custom command.
        /// As the custom command is a very device specific protocol. The controllers need to know perfectly the command structure
        /// otherwise this will not work.
        /// </summary>
        /// <param name="command">The command string.</param>
        public override void RequestCustomCommand(String command)
        {
            // The command text is logged before any check, including when the driver is busy or
            // the command is empty.
            Shared.SharedUtilities.AddToLogFile(this.Logfile, "RequestCustomCommand" + command);

            // While another operation holds the socket, the command is dropped with only a log
            // line; no callback is raised.
            if (this._socket != null)
            {
                Shared.SharedUtilities.AddToLogFile(this.Logfile, "RequestCustomCommand_SocketError");
                return;
            }

            try
            {
                // An empty command is reported through the callback with its error flag set and
                // never opens a connection.
                if (!command.ContainsData())
                {
                    if (this.OnCustomCommandCallBack != null)
                    {
                        this.OnCustomCommandCallBack(this, new CustomCommandCallBackEventArgs(this, true, "Command is empty"));
                    }
                    return;
                }

                // No receive timeout is set and nothing is read back; the command is sent exactly
                // as given, without any line ending added.
                this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this._socket.Connect(this.IpAddress, this.IpPort);

                Byte[] bytesToSend = System.Text.Encoding.ASCII.GetBytes(command);
                this._socket.Send(bytesToSend);

                if (this.OnCustomCommandCallBack != null)
                {
                    // The callback reports that the bytes were sent, not that the terminal
                    // accepted the command; false marks success here and true marks the error
                    // cases.
                    this.OnCustomCommandCallBack(this, new CustomCommandCallBackEventArgs(this, false, "Command triggered"));
                }

                // Closes immediately after sending, which also clears the busy marker.
                this.closeConnection();
            }
            catch (Exception ex)
            {
                this.closeConnection();
                if (this.OnCustomCommandCallBack != null)
                {
                    this.OnCustomCommandCallBack(this, new CustomCommandCallBackEventArgs(this, true, ex.Message));
                }
                Shared.SharedUtilities.AddToLogFile(this.Logfile, "Connection Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Only forwards when a handler is attached; every string argument is first passed through
        /// Optimize, while the date, approval flag, amount and recovered flag go through unchanged.
        /// </summary>
        private void RaiseSavePaymentDataEvent(DateTime tranDate, String transactionId, String orderID, Boolean isApproved, Decimal amount, String authCode, String data, String transactionType, Boolean isRecovered, String merchantReference, String terminalID)
        {
            if (this.OnSavePaymentData != null)
            {
                this.OnSavePaymentData.Invoke(this, new SavePaymentDataEventArgs(this, this.Optimize(data), tranDate, this.Optimize(transactionId), this.Optimize(orderID), isApproved, amount, this.Optimize(authCode), this.Optimize(transactionType), isRecovered, this.Optimize(merchantReference), this.Optimize(terminalID)));
            }
        }
        /// <summary>
        /// Applies the TrimData extension to a single value before it is handed to the save-payment
        /// event.
        /// </summary>
        private String Optimize(String data)
        {
            return data.TrimData();
        }
    }
}
