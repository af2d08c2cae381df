using System;
using System.Linq;
using System.Net.Sockets;
using System.Xml;

namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    public class RawMessageEventArgs : EventArgs
    {
        public RawMessageEventArgs(string message)
        {
            RawMessage = message;
        }

        public string RawMessage { get; set; }
    }

    public class ClientConnectionEventArgs : EventArgs
    {
        public ClientConnectionEventArgs(string ipAddress)
        {
            IpAddress = ipAddress;
        }



        public string IpAddress { get; set; }
    }

    public class HostInfoEventArgs : EventArgs
    {
        public HostInfoEventArgs()
        {
            

        }
    }

    public class HostErrorEventArgs : EventArgs
    {
        public HostErrorEventArgs(Exception ex)
        {
            Exception = ex;

        }

        public Exception Exception { get; set; }
    }

    public class GlobalPaymentsUKReceiptReadyEventArgs : EventArgs
    {
        public string Receipt { get; private set; }

        public int? Width { get; set; }

        public GlobalPaymentsUKReceiptReadyEventArgs(int? iWidth, string iReceipt)
        {
            this.Receipt = iReceipt;
            this.Width = iWidth;
        }
    }

    public class GlobalPaymentsUKLoginInfo
    {
        /// <summary>
        /// PC id
        /// </summary>
        public int EPosNumber { get; set; }
    }

    public class GlobalPaymentsUKPacket
    {
        /// <summary>
        /// Size of each receive buffer; ResetBuffer allocates a new one, so earlier data is never
        /// overwritten in place.
        /// </summary>
        private const int BufferLength = 65536;

        public System.Net.Sockets.Socket thisSocket;
        public byte[] dataBuffer;

        public string szData;

        public int MessageLength;
        public bool FirstBlockRecieved;

        public int MessageSizeHeader;
        public int HeaderBytesLength;

        public GlobalPaymentsUKPacket()
        {
            dataBuffer = new byte[BufferLength];
            // Received messages are prefixed with a 2-byte length header.
            HeaderBytesLength = 2;
        }

        public void ResetBuffer()
        {
            dataBuffer = new byte[BufferLength];
        }
    }

    public class GlobalPaymentsUKPaymentMetaData
    {
        /// <summary>
        /// Finalization Response
        /// </summary>
        public GlobalPaymentsUKResponseMessagePaymentFinalization FinalizationResponse { get; set; }

        /// <summary>
        /// Reversal Response
        /// </summary>
        public GlobalPaymentsUKResponseMessagePaymentReversal ReversalResponse { get; set; }

        /// <summary>
        /// Receipt Requested
        /// </summary>
        public GlobalPaymentsUKResponseMessageReceipt Receipt { get; set; }

        /// <summary>
        /// Amount to collect
        /// </summary>
        public decimal AmountRequested { get; set; }

        /// <summary>
        /// Epos ID
        /// </summary>
        public int EPosReference { get; set; }

        public bool Refund { get; set; }

        public bool CardholderNotPresent { get; set; }

        /// <summary>
        /// Initial payment step was success
        /// </summary>
        public bool SuccessInitial { get; set; }

        public bool IsCancelled { get; set; }

        /// <summary>
        /// Signature Verification Required
        /// </summary>
        public bool SignatureVerificationRequired { get; set; }

        /// <summary>
        /// Signature Verified
        /// </summary>
        public bool SignatureVerified { get; set; }

        /// <summary>
        /// Signature Verification Reversal Success
        /// </summary>
        public bool SignatureVerificationReversalSuccess { get; set; }

        public string Error { get; set; }

        public string MerchantReference { get; set; }


        public GlobalPaymentsUKPaymentStep CurrentStep { get; set; }

        public bool PaymentCollectedSuccessfully()
        {
            // A sale counts as collected only if the terminal approved it and, when a signature
            // was needed, staff confirmed it. A payment that was reversed or left unconfirmed is
            // not collected.
            return SuccessInitial && (!SignatureVerificationRequired || SignatureVerified);
        }

        public string GetDeclineMessage()
        {
            if (PaymentCollectedSuccessfully())
            {
                return "";
            }
            else if (!SuccessInitial)
            {
                // FinalizationResponse is only set when a PaymentResult arrives. If SuccessInitial
                // is false for any other reason, this is null and the message is "Decline".
                return FinalizationResponse != null ? FinalizationResponse.GetUserMessage() : "Decline";
            }
            else if (ReversalResponse != null)
            {
                return ReversalResponse.GetUserMessage();
            }
            else
            {
                return "Decline";
            }
        }
    }

    public class GlobalPaymentsUKPaymentRequest
    {
        public const int PaymentType_Sale = 1;
        public const int PaymentType_Refund = 2;

        public GlobalPaymentsUKPaymentRequest()
        {
            ReturnRep = "1";
            PaymentMode = 0;
            PaymentType = GlobalPaymentsUKPaymentMode.Sale;
            Currency = 826;
            PrivateData = "0000000000";
            ImmediateAnswer = "A010";
            ForceOnline = "B010";
        }

        /// <summary>
        /// PC id
        /// </summary>
        public int EPosNumber { get; set; }

        /// <summary>
        /// Amount to charge
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Return receipt
        /// 0 = no return
        /// 1 = return receipt
        /// </summary>
        public string ReturnRep { get; set; }

        /// <summary>
        /// Chip Mode
        /// 0 = Cardholder present
        /// 1 = Cardholder not present
        /// </summary>
        public int PaymentMode { get; set; }

        /// <summary>
        /// Is this a refund or collecting payment
        /// </summary>
        public GlobalPaymentsUKPaymentMode PaymentType { get; set; }

        /// <summary>
        /// GBP = Pounds Sterling
        /// </summary>
        public int Currency { get; set; }

        /// <summary>
        /// TICKET/VOID/FREE FIELD, this is used when asking for a receipt
        /// </summary>
        public string PrivateData { get; set; }

        /// <summary>
        /// A010 will return immediate response A000 for botot immediate response disabled
        /// also if EPosNumber &lt; 16
        /// </summary>
        public string ImmediateAnswer { get; set; }

        /// <summary>
        /// B010 normal transaction
        /// B000 disables forced online
        /// </summary>
        public string ForceOnline { get; set; }


        public virtual string GetString()
        {
            // This is a fixed-width positional record. Amounts are sent in pence, padded to 8
            // digits: 12.34 becomes "1234" and then "00001234". For POS 9, a 1234 amount sale with
            // the defaults gives "09000012341012826" + "0000000000" + "A010B010".
            return "" + //Do not prefix with a char, if the terminal Id is 9, the data will be: 09 if the char is prefixed it will be 0009
                EPosNumber.ToString("D2") + //Pos Id, 2 byte
                string.Format("{0:0}", (Amount * 100)).PadLeft(8, '0') + //Amount, 8 Byte
                ReturnRep +//Return rep, 1 byte
                Convert.ToString(PaymentMode) +//Chip Mode, 1 byte
                Convert.ToString((int)PaymentType) +//Is Refund, 1 byte
                Currency.ToString() + //Currency, 3 byte
                PrivateData.PadRight(10, '0') + //Free Field, for collecting receipt, or future use, 10 bytes
                ImmediateAnswer + //need to send back immediate response, 4 bytes
                ForceOnline; //Force Online, 4 Byte
        }
    }

    public class GlobalPaymentsUKReceiptRequest : GlobalPaymentsUKPaymentRequest
    {
        public GlobalPaymentsUKReceiptRequest()
            : base()
        {
            // "TICKET" is padded to "TICKET0000".
            PrivateData = "TICKET";
        }

    }

    public class GlobalPaymentsUKReportRequest : GlobalPaymentsUKPaymentRequest
    {
        public GlobalPaymentsUKReportRequest(int terminalId, string command)
            : base()
        {
            EPosNumber = terminalId;
            PrivateData = command;
        }
    }


    public abstract class GlobalPaymentsUKResponseMessage
    {
        public GlobalPaymentsUKResponseMessage(string message)
        {
            RawMessage = message;
        }

        public abstract GlobalPaymentsUKResponseMessageType MessageType { get; }
        public string RawMessage { get; set; }

        public static GlobalPaymentsUKResponseMessage FromString(string message)
        {
            // XML messages (broadcasts and receipts) are told apart by their prefix; everything
            // else is treated as a fixed-width text record.
            if (message.StartsWith("<?xml version=\"1.0\"", StringComparison.CurrentCultureIgnoreCase))
            {
                var xDoc = new XmlDocument();
                xDoc.LoadXml(message);
                if (xDoc.DocumentElement.Name == "BROADCAST")
                {
                    return GlobalPaymentsUKResponseMessagePaymentBroadcast.FromString(xDoc, message);
                }
                if (xDoc.DocumentElement.Name == "CREDIT_CARD_RECEIPT")
                {
                    if (!IsReportReceipt(xDoc))
                    {
                        return GlobalPaymentsUKResponseMessageReceipt.FromString(xDoc, message);
                    }
                    else
                    {
                        return GlobalPaymentsUKResponseMessageReceipt.FromStringAuxiliary(xDoc, message);
                    }
                    
                }
                return null;
            }
            else 
            {
                // Substring tests decide the type. Any text message without these markers is
                // parsed as a payment result.
                if (message.Contains("REV_DONE"))
                {
                    return GlobalPaymentsUKResponseMessagePaymentReversal.FromString(message);
                }
                else if (message.Contains("BANKINGOK") || message.Contains("EODOK") || message.Contains("XBALOK") || message.Contains("ZBALOK"))
                {
                    return GlobalPaymentsUKResponseMessageCommand.FromString(message);
                }
                else
                {
                    // The message here has no reversal or command marker. Fixed-width parsing of a
                    // short or malformed message can throw, and the caller does not catch it.
                    return GlobalPaymentsUKResponseMessagePaymentFinalization.FromString(message);
                }
            }

            
        }

        private static bool IsReportReceipt(XmlDocument doc)
        {
            try
            {
                //why cant they just make <RECEIPT STYPE="PAYMENT">?
                var auxNode = doc.DocumentElement.SelectSingleNode("RECEIPT[@STYPE='AUXILIARY']");
                if (auxNode != null) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }
    }

    public class GlobalPaymentsUKResponseMessageCommand : GlobalPaymentsUKResponseMessagePaymentReversal
    {
        public GlobalPaymentsUKResponseMessageCommand(string message) : base(message)
        {
            
        }

        public override string GetUserMessage()
        {
            if (TransactionStatus == 9)
            {
                return "Success";
            }
            return "Unknown Status";
        }


        public override GlobalPaymentsUKResponseMessageType MessageType
        {
            get
            {
                return GlobalPaymentsUKResponseMessageType.Command;
            }
        }

        public static GlobalPaymentsUKResponseMessageCommand FromString(string data)
        {
            // Layout: POS 2, status 1, amount 8 (in pence, divided by 100), mode 1, response data
            // 55, currency 3, then the rest is private data. The message must be at least 70
            // characters or Substring throws.
            int p = 0;
            var msg = new GlobalPaymentsUKResponseMessageCommand(data);

            msg.EPosNumber = Convert.ToInt32(data.Substring(p, 2));
            p += 2;
            msg.TransactionStatus = Convert.ToInt32(data.Substring(p, 1));
            p += 1;
            msg.Amount = Convert.ToDecimal(data.Substring(p, 8)) / 100;
            p += 8;
            msg.Mode = Convert.ToInt32(data.Substring(p, 1));
            p += 1;
            msg.ResponseData = data.Substring(p, 55);
            p += 55;
            msg.Currency = Convert.ToInt32(data.Substring(p, 3));
            p += 3;
            msg.PrivateData = data.Substring(p);

            return msg;
        }
    }
}
