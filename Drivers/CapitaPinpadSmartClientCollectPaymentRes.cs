/*
 * Parses the gateway's XML reply to a card payment into string properties and answers whether the
 * payment was approved, cancelled or neither. The constructor keeps the raw reply and requires the
 * header with its transaction id and status code. It also reads the optional auth detail block;
 * any field not found stays an empty string. IsApproved, IsCancelled, GetAmountDecimal and
 * GetUserMessage then work only from those stored strings.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Torrador.DeviceManager.Drivers
{
    public class CapitaPinpadSmartClientCollectPaymentRes
    {
        #region Members

        #region Static

        #region Payment Status Codes

        /// <summary>
        /// Compared as exact strings against StatusCode, so a reply of "00" or " 0" matches neither
        /// status.
        /// </summary>
        private const string Payment_Status_Ok = "0";
        private const string Payment_Status_Cancelled = "102";

        #endregion

        #region Authorisation Response Codes

        /// <summary>
        /// These codes count as success only together with status "0" in IsApproved. A reply
        /// without an auth detail block leaves ResponseCode empty, which is not in the list, so
        /// that reply is never approved.
        /// </summary>
        private readonly List<string> _responseCode_Success = new List<string>() { "00", "08", "11", "Y1", "Y3", "01", "02", "60" };

        #endregion

        #endregion

        #endregion

        public CapitaPinpadSmartClientCollectPaymentRes(string xml)
        {
            // Every property starts as an empty string, so fields the reply lacks read as ""
            // rather than null; IsApproved, GetAmountDecimal and GetUserMessage rely on this.
            InitializeMe();

            // The raw reply is stored before parsing so the caller can save it as received; if
            // parsing fails the constructor throws and no object is returned.
            XmlData = xml;
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                // The raw XML and the parser's message are appended with no separator.
                throw new Exception("Error loading response from CapitaPinpad during Collect Payment" + xml + ex.Message);
            }

            //HEADER
            var node = doc.SelectSingleNode("/*[local-name() = 'smartGatewayTranRes']/*[local-name() = 'header']");
            // The queries match on local names only, so the reply is read the same with or without
            // its namespace. A missing header makes the reply unusable and throws.
            if (node == null)
            {
                throw new Exception("Cannot find 'smartGatewayTranRes/header'" + xml);
            }

            // The transaction id and status code are required and throw if absent; the description
            // is optional and becomes "" when missing.
            UniqueTranId = CapitaPinpadSmartClient.GetNodeTextWithError(node, "*[local-name() = 'uniqueTranId']");
            StatusCode = CapitaPinpadSmartClient.GetNodeTextWithError(node, "*[local-name() = 'statusCode']");
            StatusCodeDescription = CapitaPinpadSmartClient.GetNodeTextNoError(node, "*[local-name() = 'statusCodeDescription']");

            //AUTH DETAILS (Optional)
            var authDetailNode = doc.SelectSingleNode("/*[local-name() = 'smartGatewayTranRes']/*[local-name() = 'payments']/*[local-name() = 'payment']/*[local-name() = 'authDetail']");
            // Without an auth detail block, as on a cancelled or failed transaction, every auth
            // field keeps its empty value.
            if (authDetailNode == null)
                return;

            ResponseCode = CapitaPinpadSmartClient.GetNodeTextNoError(authDetailNode, "*[local-name() = 'responseCode']");
            AuthCode = CapitaPinpadSmartClient.GetNodeTextNoError(authDetailNode, "*[local-name() = 'authCode']");
            Amount = CapitaPinpadSmartClient.GetNodeTextNoError(authDetailNode, "*[local-name() = 'amountInMinorUnits']");
            CardMnemonic = CapitaPinpadSmartClient.GetNodeTextNoError(authDetailNode, "*[local-name() = 'cardMnemonic']");
            MerchantNumber = CapitaPinpadSmartClient.GetNodeTextNoError(authDetailNode, "*[local-name() = 'merchantNumber']");
            CardType = CapitaPinpadSmartClient.GetNodeTextNoError(authDetailNode, "*[local-name() = 'cardType']");
            Message = CapitaPinpadSmartClient.GetNodeTextNoError(authDetailNode, "*[local-name() = 'message']");
            CardNo = CapitaPinpadSmartClient.GetNodeTextNoError(authDetailNode, "*[local-name() = 'cardLastFourDigits']");
        }

        #region Properties

        public string XmlData { get; private set; }
        /// <summary>
        /// UniqueTranId
        /// Type="StringMin1Max30"
        /// </summary>
        public string UniqueTranId { get; private set; }

        /// <summary>
        /// StatusCode (Transaction)
        /// minLength="1" maxLength="4" 
        /// </summary>
        public string StatusCode { get; private set; }

        /// <summary>
        /// statusCodeDescription(Transaction)
        /// minLength="1" maxLength="100"
        /// </summary>
        public string StatusCodeDescription { get; private set; }

        /// <summary>
        /// responseCode(AuthDetail 4.7)
        /// minLength="1" maxLength="2"
        /// </summary>
        public string ResponseCode { get; private set; }

        /// <summary>
        /// authCode(AuthDetail 4.8)
        /// minLength="1" maxLength="6"
        /// </summary>
        public string AuthCode { get; private set; }

        /// <summary>
        /// amount(AuthDetail 4.12)
        /// Type="NumeUnsignedInt Max15"
        /// </summary>
        public string Amount { get; private set; }

        /// <summary>
        /// cardMNemonic(AuthDetail 4.16)
        /// minLength="2" maxLength="4"
        /// </summary>
        public string CardMnemonic { get; private set; }

        /// <summary>
        /// merchantNumber(AuthDetail 4.17)
        /// minLength="1" maxLength="16"
        /// </summary>
        public string MerchantNumber { get; private set; }

        /// <summary>
        /// cardType(AuthDetail 4.19)
        /// minLength="1" maxLength="15"
        /// </summary>
        public string CardType { get; private set; }

        /// <summary>
        /// message(AuthDetail 4.34)
        /// minLength="1" maxLength="32" 
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// cardLastFourDigits(AuthDetail 4.12)
        /// Type="StringMax16" 
        /// </summary>
        public string CardNo { get; private set; }

        /// <summary>
        /// Resets every property, XmlData included, to an empty string.
        /// </summary>
        private void InitializeMe()
        {
            UniqueTranId = "";
            StatusCode = "";
            StatusCodeDescription = "";
            ResponseCode = "";
            AuthCode = "";
            Amount = "";
            CardMnemonic = "";
            MerchantNumber = "";
            CardType = "";
            Message = "";
            CardNo = "";
            XmlData = "";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Status "0" with response code "00" is approved. Status "0" with response code "05" is
        /// not, and neither is a success code under any other status.
        /// </summary>
        public bool IsApproved()
        {
            //need to check both status and response codes, as either could be bad.
            //ok status can still have bad response code.
            if (StatusCode == Payment_Status_Ok && _responseCode_Success.Contains(ResponseCode))
                return true;

            return false;
        }

        public bool IsCancelled()
        {
            if (StatusCode == Payment_Status_Cancelled)
                return true;

            return false;
        }

        public decimal? GetAmountDecimal()
        {
            if (string.IsNullOrEmpty(Amount))
                return null;

            return Convert.ToDecimal(Convert.ToDouble(Amount) / 100);
        }

        /// <summary>
        /// Returns an empty string for every reply; the payment driver passes it on as the capture
        /// method.
        /// </summary>
        public string GetCaptureMethod()
        {
            return "";
        }

        /// <summary>
        /// On status "0" the auth detail message is returned, otherwise the status description;
        /// either may be empty if the reply lacked it.
        /// </summary>
        public string GetUserMessage()
        {
            if (StatusCode == Payment_Status_Ok)
                return Message;

            return StatusCodeDescription;
        }

        #endregion
    }
}
