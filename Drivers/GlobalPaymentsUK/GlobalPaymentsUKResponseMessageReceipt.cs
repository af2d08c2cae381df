/*
 * Turns a pinpad's XML receipt document into printable text and pulls card and transaction details
 * out of it. FromString renders the MERCHANT and CUSTOMER receipt elements, plus a void version of
 * the customer receipt, and merges the metadata gathered from them. FromStringAuxiliary renders
 * only the AUXILIARY element. FormatReceipt walks the child elements of one receipt: LF elements
 * become text lines, optionally wrapped in bold markers, while OB and LO elements become line
 * breaks, rules or boxed banners. Lines are joined with a literal backslash-n sequence rather than
 * a real newline character.
 */
using System.Xml;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// 
    /// </summary>
    public class GlobalPaymentsUKResponseMessageReceipt : GlobalPaymentsUKResponseMessage
    {
        /// <summary>
        /// This is the two characters backslash and n, not a newline character, so whatever prints
        /// the receipt has to interpret it.
        /// </summary>
        private const string NEW_LINE = "\\n";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        public GlobalPaymentsUKResponseMessageReceipt(String message)
            : base(message)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        public String MerchantReceipt { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String CardHolderReceipt { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String CardHolderReceiptVoid { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public String AuxiliaryReceipt { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public GlobalPaymentsUKResponseMessageReceiptMetaData MetaData { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public override GlobalPaymentsUKResponseMessageType MessageType
        {
            get
            {
                return GlobalPaymentsUKResponseMessageType.Receipt;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static GlobalPaymentsUKResponseMessageReceipt FromString(XmlDocument doc, String data)
        {
            GlobalPaymentsUKResponseMessageReceiptMetaData merchantReceiptMetaData;
            GlobalPaymentsUKResponseMessageReceiptMetaData customerReceiptMetaData;

            GlobalPaymentsUKResponseMessageReceipt message = new GlobalPaymentsUKResponseMessageReceipt(data);

            // The XPath is relative to the root element, so it finds only RECEIPT children of the
            // root whose STYPE attribute matches. If the element is missing, the receipt becomes
            // the error text and its metadata keeps the defaults.
            message.MerchantReceipt = FormatReceipt(doc.DocumentElement.SelectSingleNode("RECEIPT[@STYPE='MERCHANT']"), out merchantReceiptMetaData, false);
            message.CardHolderReceipt = FormatReceipt(doc.DocumentElement.SelectSingleNode("RECEIPT[@STYPE='CUSTOMER']"), out customerReceiptMetaData, false);
            // The same customer node is rendered again with forVoid set, which only rewrites a
            // signature-verified line into a void notice. The metadata it writes over
            // customerReceiptMetaData has the same values as the first pass.
            message.CardHolderReceiptVoid = FormatReceipt(doc.DocumentElement.SelectSingleNode("RECEIPT[@STYPE='CUSTOMER']"), out customerReceiptMetaData, true);


            // Card, terminal and transaction details come from the merchant receipt. The print
            // default, signature flag, verification method and capture method come from the
            // customer receipt.
            GlobalPaymentsUKResponseMessageReceiptMetaData metaData = new GlobalPaymentsUKResponseMessageReceiptMetaData();
            metaData.ExpiryDate = merchantReceiptMetaData.ExpiryDate;
            metaData.MerchantId = merchantReceiptMetaData.MerchantId;
            metaData.Pan = merchantReceiptMetaData.Pan;
            metaData.PrintCardHolderReceiptByDefault = customerReceiptMetaData.PrintCardHolderReceiptByDefault;
            metaData.RequiresSignatureVerification = customerReceiptMetaData.RequiresSignatureVerification;
            metaData.TerminalId = merchantReceiptMetaData.TerminalId;
            metaData.TransactionNumber = merchantReceiptMetaData.TransactionNumber;
            metaData.TransactionType = merchantReceiptMetaData.TransactionType;
            metaData.IssuerName = merchantReceiptMetaData.IssuerName;
            metaData.AuthorizationCode = merchantReceiptMetaData.AuthorizationCode;
            metaData.VerificationMethod = customerReceiptMetaData.VerificationMethod;
            metaData.CaptureMethod = customerReceiptMetaData.CaptureMethod;

            message.MetaData = metaData;

            return message;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static GlobalPaymentsUKResponseMessageReceipt FromStringAuxiliary(XmlDocument doc, String data)
        {
            GlobalPaymentsUKResponseMessageReceiptMetaData auxiliaryMetaData;

            GlobalPaymentsUKResponseMessageReceipt message = new GlobalPaymentsUKResponseMessageReceipt(data);

            // The auxiliary metadata is gathered but not stored, so MetaData and the other receipt
            // properties of this message stay null.
            message.AuxiliaryReceipt = FormatReceipt(doc.DocumentElement.SelectSingleNode("RECEIPT[@STYPE='AUXILIARY']"), out auxiliaryMetaData);

            return message;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="metaData"></param>
        /// <param name="forVoid"></param>
        /// <returns></returns>
        private static string FormatReceipt(XmlNode xmlNode, out GlobalPaymentsUKResponseMessageReceiptMetaData metaData, bool forVoid = false)
        {
            String result = "";
            // Defaults are set before the null check so the out value is usable even when the
            // error text is returned. They are: print the card holder copy, no signature check,
            // and empty strings from the metadata constructor.
            metaData = new GlobalPaymentsUKResponseMessageReceiptMetaData();
            metaData.PrintCardHolderReceiptByDefault = true;
            metaData.RequiresSignatureVerification = false;
            
            if (xmlNode == null || xmlNode.ChildNodes == null)
            {
                return "Error: No receipt returned by pinpad";
            }

            // Only LF children add text lines. Every other element is handled in the switch and
            // leaves through continue, which skips the bold and line-break step at the end of the
            // loop.
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                String lineResult = childNode.InnerText;

                switch (childNode.Name)
                {
                    case "LF":
                        {
                            // An LF element without ID_NAME is still printed; it just sets no
                            // metadata.
                            String idName = GetAttribute(childNode, "ID_NAME", "");

                            switch (idName)
                            {
                                case "CVM RESULT":
                                    // A signature-verified result marks the receipt as needing a
                                    // signature check. In the void rendering, the printed line
                                    // becomes VOID and SIGNATURE INVALID on two lines.
                                    if (childNode.InnerText == "SIGNATURE VERIFIED")
                                    {
                                        // This is a bit of a hack
                                        metaData.RequiresSignatureVerification = true;

                                        if (forVoid)
                                        {
                                            lineResult = "VOID";
                                            lineResult += NEW_LINE;
                                            lineResult += "SIGNATURE INVALID";
                                        }
                                    }

                                    metaData.VerificationMethod = childNode.InnerText;
                                    break;

                                case "DATA SOURCE":
                                    // A capture method that mentions contactless, in any letter
                                    // case, turns off default printing of the card holder copy.
                                    if (childNode.InnerText.ContainsData() && childNode.InnerText.IndexOf("CONTACTLESS", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        metaData.PrintCardHolderReceiptByDefault = false;
                                    }
                                    metaData.CaptureMethod = childNode.InnerText;
                                    break;

                                case "MERCHANT ID":
                                    metaData.MerchantId = childNode.InnerText;
                                    break;

                                case "TID":
                                    // A value such as "TID:1234" is stored as "1234", and text
                                    // without that prefix is stored unchanged.
                                    metaData.TerminalId = childNode.InnerText.Replace("TID:", "");
                                    break;

                                case "PAN":
                                    metaData.Pan = childNode.InnerText;
                                    break;

                                case "EXPIRY DATE":
                                    metaData.ExpiryDate = childNode.InnerText;
                                    break;

                                case "TRANSACTION TYPE":
                                    metaData.TransactionType = childNode.InnerText;
                                    break;

                                case "TRANSACTION NUMBER":
                                    String tranNo = childNode.InnerText;
                                    // A value such as "TXN 0042" is stored as "0042". When
                                    // ContainsData fails, an empty string is stored.
                                    metaData.TransactionNumber = !tranNo.ContainsData() ? "" : tranNo.Replace("TXN", "").Trim();
                                    break;

                                case "ISSUER NAME":
                                    metaData.IssuerName = childNode.InnerText;
                                    break;

                                case "MESSAGE":
                                    // The code is set only from a line containing "AUTH CODE:". It
                                    // is stored with that prefix removed and surrounding spaces
                                    // trimmed.
                                    if (childNode.InnerText.Contains("AUTH CODE:"))
                                    {
                                        if (childNode.InnerText.ContainsData())
                                        {
                                            metaData.AuthorizationCode = lineResult.Replace("AUTH CODE:", "").Trim();
                                        }
                                    }
                                    break;
                            }
                        }
                        break;

                    // Layout tokens: CR adds one line break, LS and DLS add 20-character rules of
                    // '-' or '=', and TF adds five line breaks. VOIDBOX and DECLINE draw a 20-wide
                    // box of stars around a centred word.
                    case "OB":
                    case "LO":
                        switch (childNode.InnerText)
                        {
                            case "CR":
                                result += NEW_LINE;
                                break;
                            case "LS":
                                result += new String('-', 20);
                                result += NEW_LINE;
                                break;
                            case "DLS":
                                result += new String('=', 20);
                                result += NEW_LINE;
                                break;
                            case "TF":
                                result += NEW_LINE;
                                result += NEW_LINE;
                                result += NEW_LINE;
                                result += NEW_LINE;
                                result += NEW_LINE;
                                break;
                            case "VOIDBOX":
                                result += new String('*', 20);
                                result += NEW_LINE;
                                // The word is centred in 18 columns so that, with the two border
                                // stars, the line is as wide as the 20-character rules.
                                result += "*" + PadBoth("VOID", 18) + "*";
                                result += NEW_LINE;
                                result += new String('*', 20);
                                result += NEW_LINE;
                                break;
                            case "DECLINE":
                                result += new String('*', 20);
                                result += NEW_LINE;
                                result += "*" + PadBoth("DECLINED", 18) + "*";
                                result += NEW_LINE;
                                result += new String('*', 20);
                                result += NEW_LINE;
                                break;
                            default:
                                // An unknown layout token adds a single dot with no line break.
                                result += ".";
                                break;
                        }
                        continue;

                    case "IA":
                    case "DA":
                    // IA, DA and any element not named above add two dots with no line break.
                    default:
                        result += "..";
                        continue;
                }

                // The bold markers wrap only the text, not the line break after it, for example
                // <WeightBold>TOTAL</WeightBold> followed by backslash-n.
                Boolean bold = IsBold(childNode);

                if (bold)
                {
                    result += "<WeightBold>";
                }
                result += lineResult;
                if (bold)
                {
                    result += "</WeightBold>";
                }
                result += NEW_LINE;
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string PadBoth(string source, int length)
        {
            // The left padding is half the free space, rounded down, and the rest goes on the
            // right. "VOID" in 18 gets 7 spaces on each side, while "ABC" in 18 gets 7 on the left
            // and 8 on the right. A source longer than length comes back unchanged.
            int spaces = length - source.Length;
            int padLeft = spaces / 2 + source.Length;
            return source.PadLeft(padLeft).PadRight(length);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static String GetAttribute(XmlNode node, String attributeName, String defaultValue)
        {
            // The default is returned only when the attribute is absent; an attribute that is
            // present but empty returns an empty string.
            if (node.Attributes[attributeName] == null)
            {
                return defaultValue;
            }
            else
            {
                return node.Attributes[attributeName].InnerText;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static Boolean IsBold(XmlNode node)
        {
            if (node.Attributes["B"] == null)
            {
                return false;
            }
            else
            {
                // Only the exact uppercase value YES counts as bold, so "yes" or "TRUE" do not.
                if (node.Attributes["B"].InnerText == "YES")
                {
                    return true;
                }
                return false;
            }
        }
    }
}
