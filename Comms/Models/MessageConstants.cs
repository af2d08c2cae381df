/*
 * Message subjects (MSG_) and parameter names (PARAM_) as exchanged in Message's subject and name
 * XML attributes. CommunicatorBase's switch and Message.GetParameterValueOrNull compare these with
 * exact, case-sensitive matching, so changing any value's spelling or case stops it matching peers
 * still using the old text. Being const, the values are copied into calling assemblies at compile
 * time, so those must be rebuilt after a change. Regions only group lines: several MSG_ subjects
 * sit inside parameter regions, and a region implies no pairing in code.
 */
namespace Torrador.DeviceManager.Comms.Models;

public static class MessageConstants
{
    /// <summary>
    /// Same value as Message's default device id, so a Message built with the parameterless
    /// constructor already carries it; the connect message and its ack both use it.
    /// </summary>
    public const int DEVICE_NONE = -1;


    #region Common Parameters
    public const string PARAM_ERRORMSG = "ERRORMSG";
    #endregion

    #region "Basic Connect Messages"
    /// <summary>
    /// One of only two subjects CommunicatorBase acts on itself: on receipt the PROGRAMNAME value
    /// joins the client list and a CONNECTACKNOWLEDGE reply is sent.
    /// </summary>
    public const string MSG_CONNECT = "CONNECT";
    /// <summary>
    /// Its value "CONNECTACKNOWLEDGE" is longer than the identifier; on receipt it reaches
    /// ConnectReceivedAckAsync, which does nothing unless overridden.
    /// </summary>
    public const string MSG_CONNECT_ACK = "CONNECTACKNOWLEDGE";
    #endregion
    #region "Connect Message Parameters"
    /// <summary>
    /// Both the connect message and its ack fill this from the sender's Version property.
    /// </summary>
    public const string PARAM_VERSION = "COMMSVERSION";
    /// <summary>
    /// Filled from CommunicatorStatus.ClientProgram when sending; on receiving CONNECT its value is
    /// the name registered as a client and the user the ack is addressed to.
    /// </summary>
    public const string PARAM_PROGRAMNAME = "PROGRAMNAME";
    public const string PARAM_SERVERNAME = "SERVERNAME";
    public const string PARAM_PROCESSID = "PROCESSID";
    public const string PARAM_WINLOGINNAME = "WINLOGINNAME";
    public const string PARAM_LOCALPCNAME = "LOCALPCNAME";
    /// <summary>
    /// AttemptConnectAsync sends this as Convert.ToString of a bool, so the text is "True" or
    /// "False".
    /// </summary>
    public const string PARAM_RETRYPAYMENTMSG = "RETRYPAYMENTMSG";
    #endregion

    #region "Test Link Messages"
    public const string MSG_TERMINATELINK = "TERMINATELINK";
    public const string MSG_TESTLINK = "TESTLINK";
    public const string MSG_TESTREPLY = "TESTREPLY";
    #endregion
    #region "Test Link Parameters"
    public const string PARAM_RESPONSESIZE = "RESPONSESIZE";
    public const string PARAM_TESTRESPONSE = "TESTRESPONSE";
    #endregion

    #region "Msg Ack Messages"
    public const string MSG_PAYMENTMSGACK = "PAYMENTMSGACK";
    #endregion
    #region "Msg Ack parameters"
    /// <summary>
    /// Parameter values are strings, so a message id such as Message.MsgId must go in as its text
    /// form and be parsed back by the reader.
    /// </summary>
    public const string PARAM_ACKMSGID = "ACKMSGID";
    #endregion

    #region "LANE(WEBCLIENT) Activation Messages"
    public const string MSG_REQUESTDEVICES = "REQUESTDEVICES";
    #endregion
    #region "Lane (WEBCLIENT) Activation Parameters"
    /// <summary>
    /// A subject despite sitting in a parameter region.
    /// </summary>
    public const string MSG_NEWDEVICE = "NEWDEVICE";
    public const string PARAM_DEVICEDRIVER = "DRIVER";
    public const string PARAM_DEVICETYPE = "TYPE";
    /// <summary>
    /// Value "ID" is a parameter name, separate from Message's own deviceid attribute; a message
    /// can carry both with different values.
    /// </summary>
    public const string PARAM_DEVICEID = "ID";

    #endregion

    #region "Device Messages"
    public const string PARAM_DEVICEDETAIL = "DEVICEDETAIL";
    #endregion

    #region "Barcode Reader Messages"
    /// <summary>
    /// The value is just "BARCODE", so traffic shows that text rather than the identifier.
    /// </summary>
    public const string MSG_BARCODERECEIVED = "BARCODE";
    public const string MSG_REQUESTBARCODE = "REQUESTBARCODE";
    #endregion
    #region "Barcode Reader Parameters"
    public const string PARAM_BARCODENUMBER = "BARCODENUMBER";
    public const string PARAM_SCANNERNUMBER = "SCANNERNUMBER";
    /// <summary>
    /// Another subject placed among parameters; its value has no underscore.
    /// </summary>
    public const string MSG_BARCODEERROR = "BARCODEERROR";
    public const string PARAM_ISMEMBERNO = "ISMEMBERNO";
    public const string PARAM_BARCODEOWNERTYPE = "BARCODEOWNERTYPE";
    public const string PARAM_BARCODEOWNERID = "BARCODEOWNERID";
    #endregion

    #region "SmartCard Reader Messages"
    public const string MSG_REQUESTSMARTCARD = "REQUESTSMARTCARD";
    public const string MSG_SMARTCARDRECEIVED = "SMARTCARDRECEIVED";
    public const string MSG_SMARTCARDERROR = "SMARTCARDERROR";
    #endregion
    #region "SmartCard Reader Parameters"
    public const string PARAM_SM_CARDNO = "CARDNO";
    public const string PARAM_SM_SURNAME = "SURNAME";
    public const string PARAM_SM_TITLE = "TITLE";
    public const string PARAM_SM_FORENAMES = "FORENAMES";
    public const string PARAM_SM_INITIALS = "INITIALS";
    public const string PARAM_SM_DOB = "DOB";

    /// <summary>
    /// The value contains a space; names are attribute values so this serializes, but lookups must
    /// include the space, as with "POSTAL TOWN" and "ADDRESS VALID".
    /// </summary>
    public const string PARAM_SM_HOUSENUMBER = "HOUSE NUMBER";

    public const string PARAM_SM_SUBDWELLING = "SUBDWELLING";

    /// <summary>
    /// Value "STREET", not "STREETNAME".
    /// </summary>
    public const string PARAM_SM_STREETNAME = "STREET";

    public const string PARAM_SM_LOCALITY = "LOCALITY";

    public const string PARAM_SM_POSTTOWN = "POSTAL TOWN";

    public const string PARAM_SM_COUNTY = "COUNTY";

    public const string PARAM_SM_POSTCODE = "POSTCODE";

    public const string PARAM_SM_ADDRESSVALID = "ADDRESS VALID";

    public const string PARAM_SM_DISTRICT = "DISTRICT";

    public const string PARAM_SM_HOMETEL = "HOMETEL";
    public const string PARAM_SM_WORKTEL = "WORKTEL";
    public const string PARAM_SM_MOBILETEL = "MOBILETEL";
    public const string PARAM_SM_EMAIL = "EMAIL";

    public const string PARAM_SM_PRIVACY = "PRIVACY";
    public const string PARAM_SM_NAME = "NAME";
    public const string PARAM_SM_AUTHORITY = "AUTHORITY";
    public const string PARAM_SM_CONCESSION = "CONCESSION";

    public const string PARAM_SM_GENDER = "GENDER";
    public const string PARAM_SM_GENDERCODE = "GENDERCODE";
    public const string PARAM_SM_RESIDENT = "RESIDENT";
    public const string PARAM_SM_ETHNICCODE = "ETHNICCODE";
    /// <summary>
    /// Same value as PARAM_PASSWORD; a message holding both yields only the first from a name
    /// lookup.
    /// </summary>
    public const string PARAM_SM_PASSWORD = "PASSWORD";
    public const string PARAM_SM_ETHNICITY1 = "ETHNICITY1";
    public const string PARAM_SM_ETHNICITY2 = "ETHNICITY2";
    public const string PARAM_SM_NOTES = "NOTES";

    public const string PARAM_SM_AUTHLEVEL = "AUTHLEVEL";


    public const string PARAM_SM_VERIFIEDDATE = "VERIFIEDDATE";
    public const string PARAM_SM_EXPIRYDATE = "EXPIRYDATE";

    public const string PARAM_SM_AGEVERIFIED = "AGEVERIFIED";

    public const string PARAM_SM_STUDENT = "STUDENT";
    public const string PARAM_SM_SPECIALNEEDSCODE = "SPECIALNEEDSCODE";
    public const string PARAM_SM_MOBILITYCODE = "MOBILITYCODE";
    public const string PARAM_SM_UNEMPLOYED = "UNEMPLOYED";
    public const string PARAM_SM_INCOMELEVELCODE = "INCOMELEVELCODE";


    public const string PARAM_SM_STUDENTEXPIRYDATE = "STUDENTEXPIRYDATE";
    public const string PARAM_SM_MOBILITYEXPIRYDATE = "MOBILITYEXPIRYDATE";
    public const string PARAM_SM_UNEMPLOYMENTEXPIRYDATE = "UNEMPLOYMENTEXPIRYDATE";
    public const string PARAM_SM_INCOMELEVELEXPIRYDATE = "INCOMELEVELEXPIRYDATE";
    public const string PARAM_SM_ALLERGIES = "ALLERGIES";
    public const string PARAM_SM_BLOODGROUP = "BLOODGROUP";
    public const string PARAM_SM_SERIOUSILLNESS = "SERIOUSILLNESS";
    public const string PARAM_SM_NHSNUMBER = "NHSNUMBER";
    public const string PARAM_SM_PRACTICE = "PRACTICE";
    #endregion

    #region "Photo Messages"
    public const string MSG_REQUESTPHOTO = "REQUESTPHOTO";
    #endregion
    #region "Photo Parameters"
    public const string PARAM_WIDTH = "WIDTH";
    public const string PARAM_HEIGHT = "HEIGHT";
    /// <summary>
    /// A subject inside the photo parameter region, as are the cancelled and error subjects below
    /// it.
    /// </summary>
    public const string MSG_PHOTO = "PHOTO";
    /// <summary>
    /// Long values are cut to 100 characters by Message.ToString, so logged text shows only a
    /// prefix of this data.
    /// </summary>
    public const string PARAM_PHOTODATA = "PHOTODATA";
    public const string MSG_PHOTOCANCELLED = "PHOTOCANCELLED";
    public const string MSG_PHOTOERROR = "PHOTOERROR";
    #endregion

    #region "Print Receip Messages"
    public const string MSG_PRINTRECEIPT = "PRINTRECEIPT";
    #endregion
    #region "Print Receipt Parameters"
    public const string PARAM_RECEIPTTEXT = "RECEIPTTEXT";
    #endregion

    #region "Display Receipt Messages"
    public const string MSG_PRINTCARD = "PRINTCARD";
    #endregion
    #region "Display Receipt Parameters"
    public const string PARAM_CARDDATA = "CARDDATA";
    #endregion

    #region "Print Receipt Image Messages"
    public const string MSG_PRINTRECEIPTIMAGE = "PRINTRECEIPTIMAGE";
    #endregion
    #region "Print Receipt Image Parameters"
    public const string PARAM_RECEIPTIMAGEDATA = "RECEIPTIMAGEDATA";
    #endregion

    #region "Open Drawer Messages"
    public const string MSG_OPENDRAWER = "OPENDRAWER";
    #endregion

    #region "Open Gate Messages"
    public const string MSG_OPENGATE = "OPENGATE";
    #endregion
    #region "Open Gate Parameters"
    public const string PARAM_GATENUMBER = "GATENUMBER";
    /// <summary>
    /// The value keeps its underscores, unlike MSG_OPENGATE_WITH_RELEASE_OPTION's value below,
    /// which drops them.
    /// </summary>
    public const string PARAM_GATE_RELEASE_IMMEDIATELY = "GATE_RELEASE_IMMEDIATELY";
    #endregion


    #region "Gate list"
    public const string MSG_SENDGATELIST = "SENDGATELIST";
    #endregion

    public const string MSG_OPENGATE_WITH_RELEASE_OPTION = "OPENGATEWITHRELEASEOPTION";
    public const string MSG_GATEOPENED = "GATEOPENED";

    #region "Request Payments Messages"
    public const string MSG_REQUESTPAYMENT = "REQUESTPAYMENT";
    public const string MSG_REQUESTTOKEN = "REQUESTTOKEN";


    #endregion
    #region "Request Payment Parameters"
    public const string PARAM_MERCHANTACCOUNTNUMBER = "MERCHANTACCOUNTNUMBER";
    /// <summary>
    /// Distinct from PARAM_MERCHANT_REF ("MERCHANTREF"); a reader must ask for the exact key the
    /// sender used.
    /// </summary>
    public const string PARAM_MERCHANTREFERENCE = "MERCHANTREFERENCE";
    public const string PARAM_AMOUNT = "AMOUNT";
    /// <summary>
    /// "CASHBACKAMOUNT" and PARAM_CASHBACKVALUE's "CASHBACKVALUE" are two separate keys.
    /// </summary>
    public const string PARAM_CASHBACK_AMOUNT = "CASHBACKAMOUNT";
    public const string PARAM_REFUND = "REFUND";
    public const string PARAM_OFFLINE = "OFFLINE";
    public const string PARAM_FORCEONLINE = "FORCEONLINE";
    public const string PARAM_CARDHOLDERNOTPRESENT = "CARDHOLDERNOTPRESENT";
    public const string PARAM_AUTHORISEONLY = "AUTHORISEONLY";
    public const string PARAM_CONTINUOUSAUTHORITY = "CONTINUOUSAUTHORITY";
    public const string PARAM_RECOVEREDTRANSACTION = "RECOVEREDTRANSACTION";
    /// <summary>
    /// Value "ALLOWZEROVALUE" has no part matching the identifier's _PREAUTH suffix.
    /// </summary>
    public const string PARAM_ALLOWZEROVALUE_PREAUTH = "ALLOWZEROVALUE";
    public const string PARAM_UNATTENDEDDEVICE = "UNATTENDEDDEVICE";
    public const string PARAM_ELECTRONICCOMMERCE = "ELECTRONICCOMMERCE";
    public const string PARAM_ALLOWCNPBETTING = "ALLOWCNPBETTING";
    public const string PARAM_ACCOUNTID = "ACCOUNTID";
    public const string PARAM_PINPADCARDTYPE = "PINPADCARDTYPE";
    #endregion

    #region "Payment Received Messages"
    public const string MSG_PAYMENTRECEIVED = "PAYMENTRECEIVED";
    public const string MSG_TOKENGENERATED = "TOKENGENERATED";
    public const string MSG_TOKENREFUSED = "TOKENREFUSED";

    public const string MSG_TOKENCANCELLED = "TOKENCANCELLED";
    public const string MSG_TOKENERROR = "TOKENERROR";
    public const string MSG_PAYMENTREFUSED = "PAYMENTREFUSED";

    #endregion
    #region "Payment Received Parameters"

    public const string PARAM_TRANSACTIONRESULT = "TRANSACTIONRESULT";
    public const string PARAM_TRANSACTIONVALUE = "TRANSACTIONVALUE";
    public const string PARAM_CASHBACKVALUE = "CASHBACKVALUE";
    public const string PARAM_GRATUITYVALUE = "GRATUITYVALUE";
    public const string PARAM_CARDEXPIRYDATE = "CARDEXPIRYDATE";
    public const string PARAM_CARDISSUENUMBER = "CARDISSUENUMBER";
    public const string PARAM_CARDSTARTDATE = "CARDSTARTDATE";
    public const string PARAM_TRANSACTIONDATETIME = "TRANSACTIONDATETIME";
    public const string PARAM_MERCHANTNUMBER = "MERCHANTNUMBER";
    public const string PARAM_TERMINALID = "TERMINALID";
    public const string PARAM_SCHEMENAME = "SCHEMENAME";
    /// <summary>
    /// Value is "CARDFLOORLIMIT", with a CARD prefix the identifier lacks.
    /// </summary>
    public const string PARAM_FLOORLIMIT = "CARDFLOORLIMIT";
    public const string PARAM_EFTSEQUENCENUMBER = "EFTSEQUENCENUMBER";
    /// <summary>
    /// Value "AUTHORISATIONCODE" is spelled out in full.
    /// </summary>
    public const string PARAM_AUTHCODE = "AUTHORISATIONCODE";
    public const string PARAM_CUSTOMERVERIFICATIONMETHOD = "CUSTOMERVERIFICATIONMETHOD";
    public const string PARAM_CAPTUREMETHOD = "CAPTUREMETHOD";
    /// <summary>
    /// The value is "GENERATEDTOKEN", which differs in letter order from the identifier.
    /// </summary>
    public const string PARAM_GENREATEDTOKEN = "GENERATEDTOKEN";
    public const string PARAM_CARDNUMBER = "CARDNUMBER";
    public const string PARAM_ISRECOVERED = "ISRECOVERED";
    public const string PARAM_TRANTYPE = "TRANTYPE";
    #endregion

    #region "Payment Error messages"
    public const string MSG_PAYMENTERROR = "PAYMENTERROR";
    #endregion
    #region "Payment Error Parameters"
    public const string PARAM_MERCHANT_REF = "MERCHANTREF";
    #endregion

    #region "WebClient/Server Payment log in"
    public const string MSG_PAYMENTLOGIN = "PAYMENTLOGIN";
    public const string MSG_PAYMENTLOGOUT = "PAYMENTLOGOUT";

    public const string PARAM_USERID = "USERID";
    /// <summary>
    /// Same text as PARAM_SM_PASSWORD, so the two cannot be told apart by name inside one message.
    /// </summary>
    public const string PARAM_PASSWORD = "PASSWORD";
    public const string PARAM_OPTIONS = "OPTIONS";

    #endregion

    #region "Payment cancelled messages"
    public const string MSG_PAYMENTCANCEL = "PAYMENTCANCEL";
    public const string MSG_PAYMENTCANCELLED = "PAYMENTCANCELLED";
    #endregion
    #region "Payment cancelled parameters"
    /// <summary>
    /// The only mixed-case value here; "ERRORSTRING" would not match it, and it is a different key
    /// from PARAM_ERRORMSG.
    /// </summary>
    public const string PARAM_ERRORSTRING = "ErrorString";
    #endregion

    #region "Save Payment Data Messages"
    public const string MSG_SAVEPAYMENTDATA = "SAVEPAYMENTDATA";
    #endregion
    #region "Save Payment Data Parameters"
    public const string PARAM_ORDERID = "ORDERID";
    public const string PARAM_TRANNO = "TRANNO";
    public const string PARAM_DATETIME = "DATETIME";
    public const string PARAM_PAYMENTDATA = "PAYMENTDATA";
    public const string PARAM_APPROVED = "APPROVED";
    /// <summary>
    /// A subject placed among save-payment-data parameters.
    /// </summary>
    public const string MSG_PRINTPAYMENTDATA = "PRINTPAYMENTDATA";
    #endregion
    #region "Save Payment Data Parameters"
    #endregion

    #region "Tokens Geneated Partially Messages"
    public const string MSG_TOKENGENERATEDPARTIALLY = "TOKENGENERATEDPARTIALLY";
    #endregion
    #region "Tokens Geneated Partially Parameters"
    public const string PARAM_ISERROR = "ISERROR";
    public const string PARAM_MESSAGE = "MESSAGE";
    #endregion

    #region "Void Payment Messages"
    public const string MSG_PAYMENTVOIDPROCESSED = "PAYMENTVOIDPROCESSED";
    public const string MSG_PAYMENTVOID = "PAYMENTVOID";
    #endregion
    #region "Wait"
    public const string PARAM_SUCCESS = "SUCCESS";
    public const string PARAM_ISCREDITCARD = "ISCREDITCARD";
    #endregion

    #region "Document Scan Messages"
    public const string MSG_DOCUMENTSCANNED = "DOCUMENTSCANNED";  //The client has submitted the document.
    public const string MSG_DOCUMENTSCANCANCELLED = "DOCUMENTSCANCANCELLED";
    public const string MSG_DOCUMENTSCANERROR = "DOCUMENTSCANERROR";
    public const string MSG_SCANDOCUMENT = "SCANDOCUMENT"; //Request the device specified to scan the document.
    #endregion
    #region "Document scan parameters"
    public const string PARAM_UPLOADURL = "UPLOADURL";
    public const string PARAM_FILENAME = "FILENAME";
    public const string PARAM_MIMETYPE = "MIMETYPE";
    public const string PARAM_BLACKANDWHITE = "BLACKANDWHITE";
    public const string PARAM_UNIQUEDOCSCANID = "UNIQUEDOCSCANID";
    /// <summary>
    /// Byte counts, like all values, travel as text and must be parsed by the reader.
    /// </summary>
    public const string PARAM_MINSIZEBYTES = "MINSIZEBYTES";
    public const string PARAM_MAXSIZEBYTES = "MAXSIZEBYTES";
    #endregion

    #region "Payment Progress Status Messages"
    public const string MSG_PAYMENTPROGRESS = "PAYMENTPROGRESS";
    #endregion
    #region "Payment Progress State PARAMETERS"
    public const string PARAM_PAYMENT_MESSAGE = "PAYMENTPROGRESSMESSAGE";
    public const string PARAM_PAYMENT_NO_RETURN = "PAYMENTPROGRESSNORETURN";
    #endregion

    #region "Custom Command on PaymentDevice Messages"
    public const string MSG_CUSTOMCOMMANDONPAYMENTDEVICECALLBACK = "CUSTOMCOMMANDONPAYMENTDEVICECALLBACK";
    #endregion
    #region "Custom Command on PaymentDevice Parameter"
    #endregion

    #region "Request Custom Command on PaymentDevice Messages"
    public const string MSG_REQUESTCUSTOMCOMMANDONPAYMENTDEVICE = "REQUESTCUSTOMCOMMANDONPAYMENTDEVICE";
    #endregion
    #region "Request Custom Command on PaymentDevice Parameters"
    public const string PARAM_COMMAND = "COMMAND";
    #endregion

    #region "Query Connection Status Messages"
    public const string MSG_QUERYCONNECTIONSTATUS = "QUERYCONNECTIONSTATUS";

    /// <summary>
    /// The value has no underscore, although the identifier has one.
    /// </summary>
    public const string MSG_QUERYCONNECTIONSTATUS_ACK = "QUERYCONNECTIONSTATUSACK";
    #endregion

    #region "Tokens generated messages"
    #endregion
    #region "Tokens Generated Parameters"
    public const string PARAM_TOKENID = "TOKENID";
    #endregion

    #region "StickyLabels Messages"
    public const string MSG_PRINTSTICKYLABELS = "PRINTSTICKYLABELS";
    #endregion
    #region "StickyLabels Parameters"
    public const string PARAM_STICKYLABELSTEXT = "STICKYLABELSTEXT";
    #endregion

    #region "Access Control Verify Client PC"
    /// <summary>
    /// A location guid also travels as text in the parameter value.
    /// </summary>
    public const string PARAM_CLIENTPC_LOCATIONGUID = "CLIENTPCLOCATIONGUID";

    #endregion

    #region "Access Control Check"
    public const string MSG_ACCESSCONTROLCHECK = "ACCESSCONTROLCHECK";
    #endregion
    #region "Access Control Check Parameteres"
    /// <summary>
    /// Value "ACCESSCONTROLCHECKRESULT" has no counterpart to the identifier's DETAIL part.
    /// </summary>
    public const string PARAM_ACCESSCONTROLCHECK_RESULT_DETAIL = "ACCESSCONTROLCHECKRESULT";
    public const string PARAM_ALLOWED = "ALLOWED";
    /// <summary>
    /// The value keeps an underscore, unlike most names here.
    /// </summary>
    public const string PARAM_PROCESSING_TIME = "PROCESSING_TIME";

    /// <summary>
    /// A subject whose value keeps an underscore, unlike the other error subjects such as
    /// "BARCODEERROR".
    /// </summary>
    public const string MSG_ACCESSCONTROLCHECK_ERROR = "ACCESSCONTROLCHECK_ERROR";
    #endregion

    #region "Access Control Note"
    public const string PARAM_NOTE = "NOTE";

    #endregion

    #region "BarcodeScanner"
    public const string MSG_SET_BARCODESCANNERMODE = "SETBARCODESCANNERMODE";
    public const string PARAM_REDIRECT_BARCODE_TO_POS = "REDIRECTBARCODETOPOS";
    #endregion

    #region "Merchant Login Options"
    /// <summary>
    /// Differs from "PAYMENTLOGIN", so a check for MSG_PAYMENTLOGIN does not match this subject.
    /// </summary>
    public const string MSG_PAYMENTLOGIN_PROTECTED = "PAYMENTLOGIN_PROTECTED";
    #endregion
}
