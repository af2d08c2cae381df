using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Torrador.DeviceManager.Legacy.Contracts;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Builds the request XML from templates, passes it to the integration server, logs both sides
    /// and parses the reply.
    /// </summary>
    public class CapitaPinpadSmartClient
    {
        /// <summary>
        /// Placeholders in braces are filled by string Replace, so values are inserted without XML
        /// escaping.
        /// </summary>
        private const string Xml_StatusCheck = @"<?xml version=""1.0""?><smartGatewayStatusRequest xmlns = ""https://support.capita-software.co.uk/selfservice/"" ><smartClientCredentials><smartClientIpAddress>{SmartClientIpAddress}</smartClientIpAddress><smartClientPort>{SmartClientPort}</smartClientPort><siteId>{SiteId}</siteId></smartClientCredentials></smartGatewayStatusRequest>"; 
        /// <summary>
        /// {AmountInMinorUnits} occurs twice and Replace fills both, so the item and payment
        /// amounts always match.
        /// </summary>
        private const string Xml_CardPayment = @"<?xml version=""1.0""?><smartGatewayTranReq xmlns=""https://support.capita-software.co.uk/selfservice/""><header><gatewayMethod>{PanEntryMethod}</gatewayMethod><smartClientDetails><smartClientIpAddress>{SmartClientIpAddress}</smartClientIpAddress><smartClientPort>{SmartClientPort}</smartClientPort></smartClientDetails><sourceDetails><siteId>{SiteId}</siteId><machineCode>{MachineCode}</machineCode><uniqueTranId>{UniqeTranId}</uniqueTranId><userCode>{UserCode}</userCode></sourceDetails></header><invoice><items><item><fundCode>{FundCode}</fundCode><amountInMinorUnits>{AmountInMinorUnits}</amountInMinorUnits></item></items></invoice><payments><payment><paymentGeneral><amountInMinorUnits>{AmountInMinorUnits}</amountInMinorUnits></paymentGeneral></payment></payments></smartGatewayTranReq>"; 
        private const int Timeout_Default = 2;

        #region Members

        private ILegacyIntegrationServer _server;

        private string _smartClientAddress;
        private int _smartClientPort;
        private string _smartGatewayUrl;
        private string _siteId;
        private string _machineCode;//=Posbank Code

        private string _userCode;
        private string _fundingCode;
        private string _referenceCode;

        private int _timeout;
        private string _logFile;

        #endregion

        /// <summary>
        /// Creates the legacy integration server (in process; there is no COM registration here) and
        /// points it at the SmartGateway service. The timeout is in minutes (0 or less means the
        /// default); the SOAP proxy takes milliseconds.
        /// </summary>
        public CapitaPinpadSmartClient(string smartGatewayUrl, string smartClientAddress, int smartClientPort, string siteId, string machineCode, string userCode, string fundingCode, int timeout, string logFile)
        {
            _smartGatewayUrl = smartGatewayUrl;
            _smartClientAddress = smartClientAddress;
            _smartClientPort = smartClientPort;
            _siteId = siteId;
            _machineCode = machineCode;
            _userCode = userCode;
            _fundingCode = fundingCode;
            _timeout = timeout > 0 ? timeout : Timeout_Default;
            _logFile = logFile;

            _server = new Torrador.DeviceManager.Legacy.Integrations.LegacyIntegrationServerImp();
            var error = _server.CapitaInitialize(GetSmartGatewayUrl(), _timeout * 60000);
            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }
        }

        #region Status Check

        public CapitaPinpadSmartClientStatusCheckRes CheckStatus()
        {
            var xml = GetXmlForStatusCheck();
            AddLog(xml);

            var responseXml = _server.CapitaStatusCheck(xml);
            AddLog(responseXml);

            return new CapitaPinpadSmartClientStatusCheckRes(responseXml);
        }

        #endregion

        #region CollectPayment

        /// <summary>
        /// uniqueTranId must be unique.
        /// amount has to be in pence.
        /// </summary>
        public CapitaPinpadSmartClientCollectPaymentRes CollectPayment(string uniqueTranId, string amount, bool cardholderNotPresent)
        {
            var xml = GetXmlForCardPayment(uniqueTranId, amount, cardholderNotPresent);
            AddLog(xml);

            // Both request and reply are logged in full, so the log holds whatever these documents
            // carry.
            var responseXml = _server.ExtendedPayment(xml);
            AddLog(responseXml);

            return new CapitaPinpadSmartClientCollectPaymentRes(responseXml);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Get Inner Text of a node throwing an error if not found
        /// </summary>
        /// <param name="node">The parent node</param>
        /// <param name="query">The xpath query to filter packets required</param>
        /// <returns>The child text.</returns>
        public static string GetNodeTextWithError(XmlNode node, string query)
        {
            // A missing node throws so required reply fields cannot silently read as empty.
            var child = node.SelectSingleNode(query);
            if (child == null)
                throw new Exception("Error loading query." + query);

            return child.InnerText;
        }

        /// <summary>
        /// Get Inner Text of a node returning string.empty on error
        /// </summary>
        /// <param name="node">The parent node</param>
        /// <param name="query">The xpath query to filter packets required</param>
        /// <returns>The child text.</returns>
        public static string GetNodeTextNoError(XmlNode node, string query)
        {
            var child = node.SelectSingleNode(query);
            if (child == null)
                return "";

            return child.InnerText;
        }

        /// <summary>
        /// Check that the message is "OK".
        /// </summary>
        public static bool IsOk(string message)
        {
            // Case is ignored, so "ok" and "Ok" also pass; null or empty is never OK.
            return !string.IsNullOrEmpty(message) && message.ToUpper() == "OK";
        }

        private void AddLog(string message)
        {
            if (_logFile == string.Empty)
                return;

            try
            {
                StreamWriter sw = File.AppendText(_logFile);
                sw.WriteLine(DateTime.Now.ToString() + ": " + message);
                sw.Close();
                sw.Dispose();
            }
            catch
            { }
        }

        private string GetXmlForStatusCheck()
        {
            return Xml_StatusCheck
                .Replace("{SmartClientIpAddress}", _smartClientAddress)
                .Replace("{SmartClientPort}", Convert.ToString(_smartClientPort))
                .Replace("{SiteId}", _siteId);
        }

        private string GetXmlForCardPayment(string uniqueTranId, string amount, bool cardholderNotPresent)
        {
            return Xml_CardPayment
                .Replace("{SmartClientIpAddress}", _smartClientAddress)
                .Replace("{SmartClientPort}", Convert.ToString(_smartClientPort))
                .Replace("{SiteId}", _siteId)
                .Replace("{MachineCode}", _machineCode)
                .Replace("{UserCode}", _userCode)
                .Replace("{FundCode}", _fundingCode)
                .Replace("{UniqeTranId}", uniqueTranId)
                .Replace("{AmountInMinorUnits}", amount)
                .Replace("{PanEntryMethod}", cardholderNotPresent ? "CNP" : "CHIP");
        }

        private string GetSmartGatewayUrl()
        {
            var url = _smartGatewayUrl;
            if (string.IsNullOrEmpty(url))
                return "";

            // A URL already ending in .asmx or ?wsdl (in any case) is used as is; otherwise
            // CardPayments.asmx?WSDL is appended, adding a slash if needed.
            if (!url.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase) && !url.EndsWith("?wsdl", StringComparison.OrdinalIgnoreCase))
            {
                if (!url.EndsWith("/"))
                    url = url + "/";

                url = url + "CardPayments.asmx?WSDL";
            }

            return url;
        }

        /// <summary>
        /// Shutdown the Gateway driver
        /// </summary>
        public void ShutDown()
        {
            if (_server != null)
            {
                // Releases the COM reference when the server is a COM object (the in-process one
                // is not); _server is cleared to make a second call a no-op.
                if (Marshal.IsComObject(_server))
                    Marshal.ReleaseComObject(_server);
                _server = null;
            }
        }

        #endregion
    }

}
