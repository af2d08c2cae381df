/*
 * Connects the pinpad device interface to the payment gateway client and turns the gateway's
 * replies into payment events. Login parses the user and fund codes from its options, builds a new
 * gateway client and runs a status check, reporting failures to the user and as payment errors.
 * RequestPayment needs a client from Login. It encodes the amount in minor units and collects the
 * payment with the merchant reference as the transaction id. It then raises a save-data event with
 * the raw reply, followed by one of approved, cancelled or refused. Steps and messages go to the
 * log file when one is set.
 */
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverCapitaPinpad : CapitaPinpad, IDriver, ISupportsNotifyMessage
    {
        #region Events

        public event NotifyUserMessageHandler OnNotifyMessage;


        public override event PaymentProcessedHandler OnPaymentProcessed;

        public override event PaymentRefusedHandler OnPaymentRefused;

        public override event PaymentErrorHandler OnPaymentError;

        public override event PaymentCancelledHandler OnPaymentCancelled;

        public override event SavePaymentDataHandler OnSavePaymentData;

        #endregion

        #region Members

        private readonly List<string> _supportedPems = new List<string>() { "0", "1", "2" };

        private string _siteId;
        private string _userCode;
        private string _machineCode;

        private string _fundingCode;

        private CapitaPinpadSmartClient _smartClient;

        #endregion

        #region Implemented Methods

        /// <summary>
        /// Nothing is set up here; the gateway client is only created in Login, and RequestPayment
        /// before Login raises a cancelled event.
        /// </summary>
        public void DeviceInitialize()
        {
        }

        public void DeviceTerminate()
        {
            // There is nothing to release if Login never built a client.
            if (_smartClient != null)
                _smartClient.ShutDown();
        }

        public override string ToFriendlyName()
        {
            return "Capita Pinpad";
        }

        public override string GetDeviceDetails()
        {
            return $"Capita Pinpad {SmartGatewayServiceUrl}";
        }

        #endregion

        #region Gateway Callback

        public override string GetDeviceDescription()
        {
            // Gateway URL, client address and port, joined by semicolons in that order.
            return SmartGatewayServiceUrl + ";" + SmartClientAddress + ";" + SmartClientPort.ToString();
        }

        /// <summary>
        /// Login.
        /// </summary>
        public override void Login(string siteId, string machineCode, string options)
        {
            // Any failure up to creating the client ends the login without a status check and is
            // shown to the user. Examples are a bad options string or an initialize error thrown
            // by the client constructor.
            try
            {
                _siteId = siteId;
                _machineCode = machineCode;

                AddLog("Login");
                AddLog(siteId + ":" + machineCode + ":" + options);

                //options = userCode + '¬' + fundingCode
                var parts = options.Split('¬');
                // Options hold the user code and fund code separated by '¬'. "U1¬F9" gives user U1
                // and fund F9, and extra parts are ignored. "U1" alone throws, with the options
                // text as the message.
                if (parts.Length < 2)
                    throw new Exception(options);

                _userCode = parts[0];
                _fundingCode = parts[1];

                // Created only after options parse, so _smartClient is never left half configured
                // by a bad options string; a client of an earlier login is shut down once the new
                // one is made.
                var smartClient = new CapitaPinpadSmartClient(SmartGatewayServiceUrl, SmartClientAddress, SmartClientPort, _siteId, _machineCode, _userCode, _fundingCode, Timeout, Logfile);
                _smartClient?.ShutDown();
                _smartClient = smartClient;
            }
            catch (Exception e)
            {
                DisplayMessageToUser(e.Message);
                return;
            }

            try
            {
                // Only the system, server and client flags decide the outcome; the other status
                // flags are not checked. When any of the three is false, the listed failures are
                // shown and also raised as a payment error.
                var response = _smartClient.CheckStatus();
                var error = "Capita Pinpad Status Check Failed:" + Environment.NewLine;
                var message = "";
                var badDeviceStatuses = new List<string>();

                if (!response.SystemOpenOk)
                    message += @"'SystemOpenOk' = false" + Environment.NewLine;

                if (!response.SmartServerOk)
                    message += @"'SmartServerOk' = false" + Environment.NewLine;

                if (!response.SmartClientStatusOk)
                    message += @"'SmartClientStatusOk' = false" + Environment.NewLine;

                if (!string.IsNullOrEmpty(message))
                {
                    error = error + message;
                    DisplayMessageToUser(error);
                    RaisePaymentErrorEvent(error);
                }
            }
            catch (Exception e)
            {
                // An exception from the status check, such as a reply missing a required node, is
                // only shown and logged, not raised as a payment error. The new client stays in
                // place.
                DisplayMessageToUser(e.Message);
            }
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount,
            bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority,
            bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting,
            string accountId, PinpadCardType cardType)
        {
            AddLog("RequestPayment");

            // No client means Login never got as far as creating one, so the request is cancelled
            // instead of attempted.
            if (_smartClient == null)
            {
                RaisePaymentCancelledEvent("Pinpad not yet logged In from FOH. Please wait. If error perists, please restart Device Manager and FOH in correct order.");
                return;
            }

            // Amounts are sent in minor units, refunds negated: 12.34 becomes "1234" and a refund
            // of 12.34 becomes "-1234". This runs before the try below, so an amount too large for
            // Int32 throws an OverflowException out of this method instead of raising an event.
            var amountEncoded = Convert.ToString(Convert.ToInt32((refund ? (amount * -1) : amount) * 100));
            var tranDate = DateTime.Now;
            var terminalPosbankFunctionSupported = string.Empty;
            var terminalConnectionInterface = string.Empty;

            try
            {
                // The merchant reference serves as the gateway's unique transaction id and as the
                // order id in the saved data.
                var response = _smartClient.CollectPayment(merchantReference, amountEncoded, cardholderNotPresent);
                // Payment data is saved for every reply that parses, before and regardless of the
                // outcome.
                RaiseSavePaymentDataEvent(tranDate, response, merchantReference, terminalPosbankFunctionSupported, false, merchantReference, terminalConnectionInterface);

                var captureMethod = response.GetCaptureMethod();
                var temp = response.GetAmountDecimal();
                // A reply without an amount reports zero in the approved or refused event.
                var responseAmount = temp.HasValue ? temp.Value : 0;

                // Checked in order. Approved needs status "0" with a success response code, and
                // cancelled needs status "102". Anything else is a refusal, for example status "0"
                // with response code "05".
                if (response.IsApproved())
                    RaisePaymentApprovedEvent(responseAmount, tranDate, "", response.CardType, response.AuthCode,
                        response.CardNo, "", "", response.MerchantNumber, "", captureMethod);

                else if (response.IsCancelled())
                    RaisePaymentCancelledEvent(response.StatusCode + ":" + response.ResponseCode + ":" + response.GetUserMessage());

                else
                    RaisePaymentRefusedEvent(responseAmount, tranDate, "", response.CardType, response.AuthCode, "", response.StatusCode + ":" + response.ResponseCode, response.GetUserMessage());
            }
            catch (System.Net.WebException e)
            {
                // A network failure reaching the gateway is treated as a cancellation. Any other
                // exception, an unparsable reply included, raises a payment error.
                AddLog(e.Message);
                RaisePaymentCancelledEvent(e.Message);
            }
            catch (Exception e)
            {
                AddLog(e.Message);
                RaisePaymentErrorEvent(e.Message);
            }
        }

        #endregion

        #region Methods

        private void DisplayMessageToUser(string message)
        {
            OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs("CapitaPinpad", message));

            AddLog(message);
        }

        public void AddLog(string message)
        {
            // An empty path turns logging off. Any failure to write, a null path included, is
            // swallowed so logging never interrupts a payment.
            if (Logfile == string.Empty)
                return;

            try
            {
                StreamWriter sw = File.AppendText(Logfile);
                sw.WriteLine(DateTime.Now.ToString() + ": " + message);
                sw.Close();
                sw.Dispose();
            }
            catch
            { }
        }

        private void RaisePaymentApprovedEvent(decimal amount, DateTime tranDate, string terminalId,
            string cardType, string authCode, string cardNo, string expiryDate, string startDate, string merchantNo,
            string verificationMethod, string captureMethod)
        {
            // The event and its log line happen only when a handler is attached.
            if (OnPaymentProcessed != null)
            {
                //normal transaction
                var args = new PaymentProcessedEventArgs(this, amount, 0, 0, "",
                    "", "", tranDate, "", terminalId, cardType, 0, "", authCode, "", captureMethod);

                OnPaymentProcessed(this, args);
                AddLog(">> Raised Payment Processed Event");
            }
        }

        private void RaisePaymentRefusedEvent(decimal amount, DateTime tranDate, string terminalId,
            string cardType, string authCode, string cardNo, string responseCode, string errorMessage)
        {
            // Every refusal is reported with the cardholder-refused result and the status and
            // response codes before the message. Status "0", code "05" and message "DECLINED" give
            // "0:05: DECLINED".
            if (OnPaymentRefused != null)
            {
                //normal transaction
                var args = new PaymentRefusedEventArgs(this, OciusTransactionResult.CardholderRefused, amount, 0, 0, "",
                    "", "", tranDate, "", terminalId, cardType, 0, "", authCode, "", cardType, responseCode + ": " + errorMessage);

                OnPaymentRefused(this, args);
                AddLog(">> Raised Payment Refused Event");
            }
        }

        private void RaisePaymentErrorEvent(string message)
        {
            if (OnPaymentError != null)
            {
                var args = new PaymentErrorEventArgs(this, message);

                OnPaymentError(this, args);
                AddLog(">> Raised Payment Error Event:" + message);
            }
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            if (OnPaymentCancelled != null)
            {
                var args = new PaymentCancelledEventArgs(this, message);

                OnPaymentCancelled(this, args);
                AddLog(">> Raised Payment Cancelled Event:" + message);
            }
        }

        private void RaiseSavePaymentDataEvent(DateTime tranDate, CapitaPinpadSmartClientCollectPaymentRes response, string orderID,
            string transactionType, bool isRecovered, string merchantReference, string terminalID)
        {
            // The body is the raw reply XML kept by the response, so the saved record holds
            // exactly what the gateway sent.
            var body = response.XmlData;

            if (OnSavePaymentData != null)
            {
                OnSavePaymentData(this, new SavePaymentDataEventArgs(this, body, tranDate, response.UniqueTranId, orderID,
                            response.IsApproved(), response.GetAmountDecimal(), response.AuthCode ?? "", transactionType,
                            isRecovered, merchantReference, terminalID));
            }
        }

        #endregion
    }
}
