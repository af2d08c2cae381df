using System;
using System.Xml;

namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// A progress broadcast from the terminal during a payment:
    /// &lt;BROADCAST&gt;&lt;CODE&gt;..&lt;/CODE&gt;&lt;DESCRIPTION&gt;..&lt;/DESCRIPTION&gt;&lt;/BROADCAST&gt;.
    /// </summary>
    public class GlobalPaymentsUKResponseMessagePaymentBroadcast : GlobalPaymentsUKResponseMessage
    {
        /// <summary>
        /// The raw message text goes to the base class unchanged.
        /// </summary>
        public GlobalPaymentsUKResponseMessagePaymentBroadcast(String message)
            : base(message)
        {
        }

        public String Code { get; set; }

        public String Description { get; set; }

        public override GlobalPaymentsUKResponseMessageType MessageType
        {
            get
            {
                return GlobalPaymentsUKResponseMessageType.Broadcast;
            }
        }

        /// <summary>
        /// doc must already be parsed with a root element; a null DocumentElement throws here. Only
        /// direct children of the root are searched, and a missing CODE or DESCRIPTION gives an
        /// empty string, never null.
        /// </summary>
        public static GlobalPaymentsUKResponseMessagePaymentBroadcast FromString(XmlDocument doc, String data)
        {
            return new GlobalPaymentsUKResponseMessagePaymentBroadcast(data)
            {
                Code = doc.DocumentElement.SelectSingleNode("CODE")?.InnerText ?? "",
                Description = doc.DocumentElement.SelectSingleNode("DESCRIPTION")?.InnerText ?? ""
            };
        }
    }
}
