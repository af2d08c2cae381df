/*
 * Reads the gateway's status-check XML reply into one OK flag per reported component, plus the
 * supported PEM text. The componentHealth element and its systemOpen, smartServer and
 * smartClientStatus children must be present, or the constructor throws. The other children are
 * optional; when absent they give a false flag or an empty string.
 */
using System;
using System.Xml;

namespace Torrador.DeviceManager.Drivers
{
    public class CapitaPinpadSmartClientStatusCheckRes
    {
        public CapitaPinpadSmartClientStatusCheckRes(string xml)
        {
            // Only the two string properties need a starting value, since the flags default to
            // false.
            InitializeMe();

            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading response from CapitaPinpad during status check" + xml + ex.Message);
            }

            //HEADER
            var node = doc.SelectSingleNode("/*[local-name() = 'smartGatewayStatusResponse']/*[local-name() = 'componentHealth']");
            // Matching on local names ignores the namespace of the reply.
            if (node == null)
            {
                throw new Exception("Cannot find 'smartGatewayStatusResponse'/componentHealth" + xml);
            }

            // These three throw if their node is missing; the five reads below return an empty
            // string instead.
            var systemOpen = CapitaPinpadSmartClient.GetNodeTextWithError(node, "*[local-name() = 'systemOpen']");
            var smartServer = CapitaPinpadSmartClient.GetNodeTextWithError(node, "*[local-name() = 'smartServer']");
            var smartClientStatusCode = CapitaPinpadSmartClient.GetNodeTextWithError(node, "*[local-name() = 'smartClientStatus']");
            var supportedPEM = CapitaPinpadSmartClient.GetNodeTextNoError(node, "*[local-name() = 'supportedPEM']");
            var supportedPEMDesc = CapitaPinpadSmartClient.GetNodeTextNoError(node, "*[local-name() = 'supportedPEMDescription']");
            var smartNSStatus = CapitaPinpadSmartClient.GetNodeTextNoError(node, "*[local-name() = 'smartNSStatus']");
            var deviceStatus = CapitaPinpadSmartClient.GetNodeTextNoError(node, "*[local-name() = 'deviceStatus']");
            var printerStatus = CapitaPinpadSmartClient.GetNodeTextNoError(node, "*[local-name() = 'printerStatus']");

            // IsOk compares case-insensitively with "OK": "ok" sets a flag true, while "", "FAIL"
            // or a missing optional node sets it false.
            SystemOpenOk = CapitaPinpadSmartClient.IsOk(systemOpen);
            SmartServerOk = CapitaPinpadSmartClient.IsOk(smartServer);
            SmartClientStatusOk = CapitaPinpadSmartClient.IsOk(smartClientStatusCode);
            // The PEM values are kept as raw text, empty when the reply omits them.
            SupportedPEM = supportedPEM;
            SupportedPEMDescription = supportedPEMDesc;
            SmartNSStatusOk = CapitaPinpadSmartClient.IsOk(smartNSStatus);
            DeviceStatusOk = CapitaPinpadSmartClient.IsOk(deviceStatus);
            PrinterStatusOk = CapitaPinpadSmartClient.IsOk(printerStatus);
        }

        public bool SystemOpenOk { get; set; }

        public bool SmartServerOk { get; set; }

        public bool SmartClientStatusOk { get; set; }

        public string SupportedPEM { get; set; }

        public string SupportedPEMDescription { get; set; }

        public bool SmartNSStatusOk { get; set; }

        public bool DeviceStatusOk { get; set; }

        public bool PrinterStatusOk { get; set; }

        private void InitializeMe()
        {
            SupportedPEM = "";
            SupportedPEMDescription = "";
        }
    }
}
