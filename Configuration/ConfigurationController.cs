/*
 * Turns an XML device configuration into a DeviceCollection of driver objects. The two
 * file-reading overloads load the devices file as text and pass it to the string overload. That
 * overload parses the text, walks the direct children of the first Devices element and, for each
 * non-comment element, picks a loader from its Driver attribute. Most loaders check that the
 * element name fits the driver, read settings from child elements and, when validate is set,
 * enforce required and numeric settings. The main loop then assigns DeviceId and ParentDeviceId
 * and adds the result unless it is a disabled device. Any error raised while parsing or loading an
 * entry aborts the whole load as a ConfigurationException.
 */
using System;
using System.Text;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.Extensions;
using Torrador.DeviceManager.Shared.TorradorDevice;
using System.Xml;
using System.IO;

namespace Torrador.DeviceManager.Configuration;

/// <summary>
/// The class holds only constants and static methods, with no static fields, so each call builds
/// its own XmlDocument and its own collection and keeps nothing between calls.
/// </summary>
public static class ConfigurationController
{
    /// <summary>
    /// These are names read straight from the XML: the container element that holds the device
    /// entries and the attributes every entry carries. XmlDocument matches element and attribute
    /// names by case, so "devices" or "id" would not be found.
    /// </summary>
    private const String NODE_DEVICES = "Devices";
    private const String ATTRIBUTE_ID = "Id";
    private const String ATTRIBUTE_PARENTID = "ParentId";
    private const String ATTRIBUTE_DRIVER = "Driver";
    private const String ATTRIBUTE_SETTINGS = "Settings";

    /// <summary>
    /// XmlDocument gives comment nodes this name, and the main loop uses it to skip them. The other
    /// DEVICETYPE values are the element names the loaders require, and several drivers share one.
    /// The photo selector, VFW, WIA and DirectShow loaders all expect Camera, both till drawer
    /// loaders expect TillDrawer, and both Ocius loaders expect PaymentDevice.
    /// </summary>
    private const String DEVICETYPE_COMMENT = "#comment";
    private const String DEVICETYPE_CAMERA = "Camera";
    private const String DEVICETYPE_SMARTCARDREADER = "SmartcardReader";
    private const String DEVICETYPE_RECEIPTPRINTER = "ReceiptPrinter";
    private const String DEVICETYPE_BARCODESCANNER = "BarcodeScanner";
    private const String DEVICETYPE_TILLDRAWER = "TillDrawer";
    private const String DEVICETYPE_GATECONTROLLER = "GateController";
    private const String DEVICETYPE_PAYMENTDEVICE = "PaymentDevice";
    private const String DEVICETYPE_CARDPRINTER = "CardPrinter";
    private const String DEVICETYPE_RECEIPTIMAGEPRINTER = "ReceiptImagePrinter";
    private const String DEVICETYPE_PELNOREX = "Pelnorex";
    private const String DEVICETYPE_NOIRE = "Noire";
    private const String DEVICETYPE_MONERIS = "Moneris";
    private const String DEVICETYPE_MONERISCLOUD = "MonerisCloud";
    private const String DEVICETYPE_PAXTON = "Paxton";
    private const String DEVICETYPE_CAPITAPINPAD = "CapitaPinpad";
    private const String DEVICETYPE_APGUSBTILLDRAWER = "APGUSBTillDrawer";
    private const String DEVICETYPE_GLOBALPAYMENTSPINPAD = "GlobalPaymentsPinpad";
    private const String DEVICETYPE_GATEKICKER = "GateKicker";
    private const String DEVICETYPE_CHASEPINPAD = "ChasePinpad";
    private const String DEVICETYPE_GATEKICKERMULTI = "GateKickerMulti";
    private const String DEVICETYPE_DocumentScanner = "DocumentScanner";
    private const String DEVICETYPE_PaymentExpressPinpad = "PaymentExpressPinpad";
    private const String DEVICETYPE_OCIUSWINDOWLESS = "OciusWindowless";
    private const String DEVICETYPE_BARTENDER = "BarTender";
    private const String DEVICETYPE_GlobalPaymentsUK = "GlobalPaymentsUKPinpad";
    private const String DEVICETYPE_IEVOFINGERPRINTREADER = "IevoFingerPrintReader";
    
    /// <summary>
    /// These are values of the Driver attribute, matched by the switch in GetConfiguredDevices. A
    /// C# string switch compares ordinally, so case must match exactly, and "keyboardwedge" falls
    /// to the default branch. Where a DRIVER value equals a DEVICETYPE value, as with Pelnorex, the
    /// element name and the driver name are the same text.
    /// </summary>
    private const String DRIVER_KEYBOARDWEDGE = "KeyboardWedge";
    private const String DRIVER_WINDOWSDRIVER = "WindowsDriver";
    private const String DRIVER_PHOTOSELECTOR = "PhotoSelector";
    private const String DRIVER_VIDEOFORWINDOWS = "VFW";
    private const String DRIVER_FUJITSU = "FujitsuSmartcard";
    private const String DRIVER_DAISYCHAINEDTILLDRAWER = "DaisyChainedTillDrawer";
    private const String DRIVER_SERIALTILLDRAWER = "SerialTillDrawer";
    private const String DRIVER_NORTECH = "Nortech";
    private const String DRIVER_OCIUS = "Ocius";
    private const String DRIVER_WIA = "WIA";
    private const String DRIVER_SERIALPORT = "SerialPort";
    private const String DRIVER_CARDDRIVER = "ImagePrinter";
    private const String DRIVER_RECEIPTIMAGEDRIVER = "ReceiptImagePrinter";
    private const String DRIVER_PELNOREX = "Pelnorex";
    private const String DRIVER_NOIRE = "Noire";
    private const String DRIVER_MONERIS = "Moneris";
    private const String DRIVER_MONERISCLOUD = "MonerisCloud";
    private const String DRIVER_PAXTON = "Paxton";
    private const String DRIVER_CAPITAPINPAD = "CapitaPinpad";
    private const String DRIVER_APGUSBTILLDRAWER = "APGUSBTillDrawer";
    private const String DRIVER_GLOBALPAYMENTSPINPAD = "GlobalPaymentsPinpad";
    private const String DRIVER_GATEKICKER = "GateKicker";
    private const String DRIVER_GATEKICKERMULTI = "GateKickerMulti";
    private const String DRIVER_CHASEPINPAD = "ChasePinpad";
    private const String DRIVER_DirectShow = "DirectShow";
    private const String DRIVER_DocumentScanner = "DocumentScanner";
    private const String DRIVER_PaymentExpressPinpad = "PaymentExpressPinpad";
    private const String DRIVER_OCIUSWINDOWLESS = "OciusWindowless";
    private const String DRIVER_BARTENDER = "BarTender";
    private const String DRIVER_GLOBALPAYMENTSUKPINPAD = "GlobalPaymentsUKPinpad";
    private const String DRIVER_IEVOFINGERPRINTREADER = "IevoFingerPrintReader";
    private const String DRIVER_OCIUSPAYWARE = "OciusPayware";

    /// <summary>
    /// These are child element names read from inside one device entry. The loaders look them up
    /// with SelectSingleNode, which treats the name as a relative XPath and returns the first child
    /// element of that name. When a setting is repeated, only its first copy counts.
    /// </summary>
    private const String SETTING_WINRDRIVER = "WinRDriver";
    private const String SETTING_WINDRIVER = "WinDriver";
    private const String SETTING_WINDOWSDRIVER = "WindowsDriver";
    private const String SETTING_IMAGEFORMAT = "ImageFormat";
    private const String SETTING_TEMPLATE_FILE = "TemplateFile";
    private const String SETTING_CHARACTERMASK = "CharacterMask";
    private const String SETTING_INPUTMASK = "InputMask";
    private const String SETTING_TERMINATINGCHARACTER = "TerminatingCharacter";
    private const String SETTING_MAXTIMEBETWEENKEYS = "MaxTimeBetweenKeys";
    private const String SETTING_NEWLINECODE = "NewLineCode";
    private const String SETTING_TILLDRAWERCODE = "TillDrawerCode";
    private const String SETTING_CURRENCYSYMBOLCODE = "CurrencySymbolCode";
    private const String SETTING_RECEIPTCUTCODE = "ReceiptCutCode";
    private const String SETTING_RECEIPTWEIGHTBOLDCODE = "ReceiptWeightBoldCode";
    private const String SETTING_RECEIPTWEIGHTNORMALCODE = "ReceiptWeightNormalCode";
    private const String SETTING_RECEIPTPRINTLEFTCODE = "ReceiptPrintLeftCode";
    private const String SETTING_RECEIPTPRINTCENTRECODE = "ReceiptPrintCentreCode";
    private const String SETTING_KEYBOARDWEDGESTARTSENTINEL = "KeyboardWedgeStartSentinel";
    private const String SETTING_KEYBOARDWEDGEENDSENTINEL = "KeyboardWedgeEndSentinel";
    private const String SETTING_SERIALPORTSTARTSENTINEL = "SerialPortStartSentinel";
    private const String SETTING_SERIALPORTENDSENTINEL = "SerialPortEndSentinel";
    private const String SETTING_PRINTING_MODE = "PrintingMode";
    private const String SETTING_SCANNERNUMBER_SEP = "ScannerNumberSeparator";
    private const String SETTING_SCANNERNUMBER = "ScannerNumber";
    private const String SETTING_SCANNERNUMBER2 = "ScannerNumber2";
    private const String SETTING_SCANNERNUMBER1 = "ScannerNumber1";

    private const String SETTING_ISMEMBERNO = "IsMemberNo";
    private const String SETTING_PORT = "Port";
    private const String SETTING_PORTNAME = "PortName";
    private const String SETTING_POPCODE = "PopCode";
    private const String SETTING_VFWDEVICE = "VfwDeviceNumber";
    private const String SETTING_VIDEODEVICE = "VideoDeviceNumber";
    private const String SETTING_FRAMERATE = "FrameRate";
    private const String SETTING_RESOLUTIONX = "ResolutionWidth";
    private const String SETTING_RESOLUTIONY = "ResolutionHeight";
    private const String SETTING_VIEWFINDERWIDTH = "ViewFinderWidth";
    private const String SETTING_VIEWFINDERHEIGHT = "ViewFinderHeight";
    private const String SETTING_DISPLAYVIEWFINDER = "DisplayViewFinder";
    private const String SETTING_GATELIST = "GateList";
    private const String SETTING_AUTORESET = "AutoReset";
    /// <summary>
    /// IpAddress is read by several loaders (Ocius, Pelnorex, ChasePinpad, the Ievo reader and
    /// OciusPayware). Each reads it from its own entry, so the one name serves different devices
    /// without conflict.
    /// </summary>
    private const String SETTING_IPADDRESS = "IpAddress";
    private const String SETTING_IPPORT = "IpPort";
    private const String SETTING_GATEOPENTIME = "GateOpenTime";
    private const String SETTING_TIMEOUT = "Timeout";
    private const String SETTING_LOGFILE = "Logfile";
    private const String SETTING_MAXTIMEBETWEENCHARS = "MaxTimeBetweenChars";
    private const String SETTING_PASSWORD = "Password";
    private const String SETTING_PIN = "Pin";

    private const String SETTING_TEXTLOCKERINUSE = "TextLockerInUse";
    private const String SETTING_TEXTACCESSDENIED = "TextAccessDenied";
    private const String SETTING_TEXTENTRYALLOWED = "TextEntryAllowed";
    private const String SETTING_TEXTEXITALLOWED = "TextExitAllowed";
    private const String SETTING_GATENUMBER = "GateNumber";

    /// <summary>
    /// Unlike the other names, these are public, so code outside this class can refer to the same
    /// setting names that the receipt printer and camera loaders read here.
    /// </summary>
    public const String SETTING_VideoBitsPerPixel = "VideoBitsPerPixel";
    public const String SETTING_CodePage = "CodePage";
    public const String SETTING_USEWINDOWSDRIVER = "UseWindowsDriver";
    public const String SETTING_QRCODETYPE = "QRCodeType";
    public const String SETTING_MARGINLEFT = "MarginLeft";
    public const String SETTING_MARGINTOP = "MarginTop";
    private const String SETTING_RECEIPT_FOLDER = "ReceiptFolder";
    private const String SETTING_RECEIPT_NAME = "ReceiptName";
    private const String SETTING_PRINTER_NAME = "PrinterName";
    private const String SETTING_TerminalId = "TerminalId";
    private const String SETTING_TerminalIpAddress = "TerminalIpAddress";
    private const String SETTING_TDMSIpAddress = "TDMSIpAddress";
    private const String SETTING_TDMSIpAddressPort = "TDMSIpAddressPort";
    private const String SETTING_LOGINNAME = "LoginName";
    private const String SETTING_BARCODECODE = "BarcodeCode";
    private const String SETTING_BARCODEENDCODE = "BarcodeEndCode";
    private const String SETTING_Host = "Host";
    private const String SETTING_SMARTGATEWAYSERVICEURL = "SmartGatewayServiceUrl";
    private const String SETTING_SMARTCLIENTADDRESS = "SmartClientAddress";
    private const String SETTING_SMARTCLIENTPORT = "SmartClientPort";
    private const String SETTING_ComPort = "COMPort";
    private const String SETTING_CommandTimeout = "CommandTimeout";
    private const String SETTING_PromptTimeout = "PromptTimeout";
    private const String SETTING_AutoInitializeDaily = "AutoInitializeDaily";
    private const String SETTING_GatewayUrl = "GatewayUrl";
    private const String SETTING_DIRECTORY = "Directory";

    /// <summary>
    /// OciusPayware reads its two ports from these names and not from IpPort.
    /// </summary>
    private const String SETTING_TXN_IPPORT = "TxnPort";
    private const String SETTING_STATUS_IPPORT = "StatusPort";

    private const String SETTING_TERMINAL_ID = "TerminalId";
    private const String SETTING_POLLING_INTERVAL = "PollingInterval";
    private const String SETTING_REQUEST_TIMEOUT = "RequestTimeout";

    /// <summary>
    /// Reads the devices file and always validates. Use the overload with a flag to load without
    /// validation.
    /// </summary>
    public static DeviceCollection GetConfiguredDevices(ITorradorDeviceService torradorDeviceService)
    {
        // The file is read before the parsing overload's try block. A missing or unreadable file
        // therefore reaches the caller as the IO exception from File.ReadAllText, not as a
        // ConfigurationException.
        var xml = File.ReadAllText(SharedUtilities.GetDevicesFileName());
        // Passing true gives the strict load: every loader enforces its required settings, and the
        // Id range check in the main loop runs.
        return GetConfiguredDevices(xml, true, torradorDeviceService);
    }

    /// <summary>
    /// Same file as above, with validation controlled by the caller.
    /// </summary>
    public static DeviceCollection GetConfiguredDevices(Boolean validate, ITorradorDeviceService torradorDeviceService)
    {
        // This read behaves like the one in the single-argument overload, so a missing file is
        // reported by the unwrapped exception from File.ReadAllText whatever validate is.
        var xml = File.ReadAllText(SharedUtilities.GetDevicesFileName());
        return GetConfiguredDevices(xml, validate, torradorDeviceService);
    }

    /// <summary>
    /// Builds one driver per device element, in document order. Any single bad entry aborts the
    /// whole load, so no partial collection is ever returned.
    /// </summary>
    public static DeviceCollection GetConfiguredDevices(String xml, Boolean validate, ITorradorDeviceService torradorDeviceService)
    {
        try
        {
            var deviceCollection = new DeviceCollection();
            var xmlConfig = new XmlDocument();
            // LoadXml throws an XmlException for malformed text, including an empty string with no
            // root element. The catch below passes on only that exception's message.
            xmlConfig.LoadXml(xml);
            // Only the first "Devices" element is read, and each of its direct children is one
            // device entry. If the file has no such element, indexing fails, and the catch below
            // turns that into a ConfigurationException.
            var deviceElements = xmlConfig.GetElementsByTagName(NODE_DEVICES)[0].ChildNodes;
            // ChildNodes holds every kind of child node. Comments are skipped below, but a text
            // node placed directly inside Devices has no attributes, so the Driver lookup on it
            // throws and fails the whole load. Elements nested deeper than one level are never
            // visited.
            foreach (XmlNode node in deviceElements)
            {
                // This plain Device stays in place when no case assigns a driver. That happens
                // with an unknown driver name when validation is off, and it is the object that
                // gets the Id and is added.
                Device driver = new Device();

                // Only the comment test uses LocalName. The loaders compare node.Name, which
                // includes any namespace prefix on the element.
                String nodeName = node.LocalName;
                String driverName = String.Empty;

                // Only the default branch sets this flag. The validation block below uses it to
                // tell an unrecognised Driver value from a recognised one.
                Boolean isDriverMissing = false;

                // all nodes except for comments, they all should have valid driver names
                if (nodeName != DEVICETYPE_COMMENT)
                {
                    // Every element other than a comment must carry a Driver attribute. If it is
                    // absent, reading InnerText throws, and the catch reports it as a
                    // configuration error for the whole file.
                    driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

                    // Each case hands the node and the validate flag to a loader. The loader runs
                    // before the Id and ParentId checks below, so an entry with a bad setting
                    // reports that setting even when its Id is missing too.
                    switch (driverName)
                    {
                        case DRIVER_KEYBOARDWEDGE:
                            // With validate on, this loader also calls Initialize on the keyboard
                            // wedge. That has already happened when the Id checks below run.
                            driver = LoadKeyboardWedge(node, validate);
                            break;
                        case DRIVER_WINDOWSDRIVER:
                            driver = LoadReceiptPrinter(node, validate);
                            break;
                        case DRIVER_PHOTOSELECTOR:
                            driver = LoadPhotoSelector(node, validate);
                            break;
                        case DRIVER_VIDEOFORWINDOWS:
                            driver = LoadVfw(node, validate);
                            break;
                        case DRIVER_FUJITSU:
                            driver = LoadFujitsuSmartcard(node, validate);
                            break;
                        case DRIVER_DAISYCHAINEDTILLDRAWER:
                            driver = LoadDaisyChainedTillDrawer(node, validate);
                            break;
                        case DRIVER_SERIALTILLDRAWER:
                            driver = LoadSerialTillDrawer(node, validate);
                            break;
                        case DRIVER_NORTECH:
                            driver = LoadNortech(node, validate);
                            break;
                        case DRIVER_OCIUS:
                            driver = LoadOcius(node, validate);
                            break;
                        case DRIVER_WIA:
                            driver = LoadWia(node, validate);
                            break;
                        case DRIVER_SERIALPORT:
                            driver = LoadSerialPortBarcodeReader(node, validate);
                            break;
                        case DRIVER_CARDDRIVER:
                            driver = LoadCardPrinter(node, validate);
                            break;
                        case DRIVER_RECEIPTIMAGEDRIVER:
                            driver = LoadReceiptImagePrinter(node, validate);
                            break;
                        case DRIVER_PELNOREX:
                            driver = LoadPelnorex(node, validate);
                            break;
                        case DRIVER_NOIRE:
                            // LoadNoire returns nothing and always throws, so this entry always
                            // aborts the load, with or without validation, and driver is never
                            // reassigned. The Moneris, MonerisCloud and PaymentExpressPinpad cases
                            // work the same way, because their loaders also throw at once.
                            LoadNoire(node);
                            break;
                        case DRIVER_MONERIS:
                            LoadMoneris(node);
                            break;
                        case DRIVER_MONERISCLOUD:
                            LoadMonerisCloud(node);
                            break;
                        case DRIVER_PAXTON:
                            driver = LoadPaxton(node, validate);
                            break;
                        case DRIVER_CAPITAPINPAD:
                            driver = LoadCapitaPinpad(node, validate);
                            break;
                        case DRIVER_GATEKICKER:
                            driver = LoadGateKicker(node, validate);
                            break;
                        case DRIVER_GATEKICKERMULTI:
                            driver = LoadGateKickerMulti(node, validate);
                            break;
                        case DRIVER_CHASEPINPAD:
                            driver = LoadChasePinpad(node, validate);
                            break;
                        case DRIVER_DirectShow:
                            driver = LoadDirectShow(node, validate);
                            break;
                        case DRIVER_DocumentScanner:
                            driver = LoadDocumentScanner(node, validate);
                            break;
                        case DRIVER_PaymentExpressPinpad:
                            LoadPaymentExpressPinpad(node);
                            break;
                        case DRIVER_BARTENDER:
                            driver = LoadBarTender(node, validate);
                            break;
                        case DRIVER_GLOBALPAYMENTSUKPINPAD:
                            driver = LoadGlobalPaymentsUKPinpad(node, validate);
                            break;
                        case DRIVER_IEVOFINGERPRINTREADER:
                            driver = LoadIevoFingerPrintReader(node, validate);
                            break;
                        case DRIVER_OCIUSPAYWARE:
                            driver = LoadOciusPayware(node, validate);
                            break;
                        default:
                            // No loader runs, so driver is still the plain Device built at the top
                            // of the loop. The flag decides below whether that is an error.
                            isDriverMissing = true;
                            break;
                    }

                    // if the driver is a Disabled Device do not load it into the collection.
                    //
                    if (!(driver is IDeviceDisabled))
                    {
                        // A loader that returns a disabled device skips everything in this block.
                        // That entry needs no Id or ParentId and is left out of the collection,
                        // but the loader's own name and setting checks have already run and can
                        // still fail the load.
                        if (validate)
                        {
                            // An unknown driver name is rejected only when validating. Otherwise
                            // the entry still needs a numeric Id and is added as a bare Device.
                            if (isDriverMissing)
                            {
                                // The message names the unrecognised Driver value. Like every
                                // exception raised in the loop, it is rewrapped by the outer
                                // catch, which keeps only its text.
                                throw new ConfigurationException(Drivers.Strings.CONFIG_NO_DRIVER.Format(driverName));
                            }
                        }

                        // An Id attribute is required even when validation is off, because the
                        // collection is keyed by device rather than by position.
                        if (node.Attributes[ATTRIBUTE_ID] == null)
                        {
                            // The Id is absent, so the message identifies the entry by its Driver
                            // value instead. With validation off and an unknown driver, that is
                            // the unrecognised name.
                            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOID.Format(driverName));
                        }

                        // A non-numeric or empty Id throws a FormatException here whatever the
                        // value of validate. The range check below applies only when validating,
                        // so an Id of 0 or -5 is accepted with validation off.
                        Int32 deviceId = Convert.ToInt32(node.Attributes[ATTRIBUTE_ID].InnerText);
                        if (validate)
                        {
                            if (deviceId < 1)
                            {
                                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_IDNOTVALUD.Format(driverName));
                            }
                        }

                        // DeviceId is set on whatever object the loader returned, or on the plain
                        // Device when the driver name was not recognised.
                        driver.DeviceId = deviceId;

                        if (node.Attributes[ATTRIBUTE_PARENTID] != null)
                        {
                            // Any integer is accepted here, including 0 or a negative value, and a
                            // non-numeric ParentId throws a FormatException whatever validate is.
                            // When validating, the daisy-chained till drawer's loader has already
                            // required this attribute to be present.
                            driver.ParentDeviceId = Convert.ToInt32(node.Attributes[ATTRIBUTE_PARENTID].InnerText);
                        }
                        else
                        {
                            // -1 is the value used for "no parent". A device with no ParentId
                            // attribute is treated as top level.
                            driver.ParentDeviceId = -1;
                        }

                        // Entries are added in document order, and only after every check on that
                        // entry has passed.
                        deviceCollection.Add(driver);
                    }
                }
            }

            // A Devices element with no children, or with only comments, gives an empty collection
            // and not an error.
            return deviceCollection;
        }
        catch (Exception ex)
        {
            // Every failure is rethrown as a ConfigurationException that carries only the message.
            // That includes parse errors and ConfigurationExceptions from the loaders, so callers
            // see one exception type, and the original type and stack are not kept.
            throw new ConfigurationException(ex.Message);
        }
    }

    /// <summary>
    /// Only the Pin setting is read for this driver (the default PIN stays when it is absent), and
    /// the element name is not checked against a device type.
    /// </summary>
    private static FujitsuSmartcard LoadFujitsuSmartcard(
        XmlNode deviceNode,
        Boolean validate)
    {
        var smartcard = new DriverFujitsuSmartcard();
        // The lookup runs twice, once to test and once to read, and both calls find the first Pin
        // child. An empty Pin element sets an empty PIN; only a missing one keeps the default.
        if (deviceNode.SelectSingleNode(SETTING_PIN) != null)
            smartcard.Pin = deviceNode.SelectSingleNode(SETTING_PIN).InnerText;
        return smartcard;
    }

    /// <summary>
    /// Builds a receipt printer. Only WindowsDriver is required, and only when validating. Every
    /// other code setting falls back to an empty string, so a missing setting and an empty element
    /// behave the same.
    /// </summary>
    private static ReceiptPrinter LoadReceiptPrinter(XmlNode node, Boolean validate)
    {
        // The element name and Driver attribute are read only to build the mismatch message. The
        // main loop has already read the Driver attribute, so it is known to exist, and every
        // other loader starts the same way.
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        ReceiptPrinter receiptPrinter = new DriverReceiptPrinter();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_RECEIPTPRINTER)
        {
            // This name check runs whether or not validate is set, so a WindowsDriver entry under
            // any element other than ReceiptPrinter always fails the load.
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        String windowsDriver;
        // Each setting below follows the same pattern. An absent element gives an empty string,
        // and a present one gives its InnerText, which also takes in the text of any nested
        // elements and is not trimmed.
        if (node.SelectSingleNode(SETTING_WINDOWSDRIVER) == null)
        {
            windowsDriver = String.Empty;
        }
        else
        {
            windowsDriver = node.SelectSingleNode(SETTING_WINDOWSDRIVER).InnerText;
        }

        String newLineCode;
        // The control-code settings are kept as raw text and passed on unchanged. This method does
        // not interpret or convert them.
        if (node.SelectSingleNode(SETTING_NEWLINECODE) == null)
        {
            newLineCode = String.Empty;
        }
        else
        {
            newLineCode = node.SelectSingleNode(SETTING_NEWLINECODE).InnerText;
        }

        String tillDrawerCode;
        if (node.SelectSingleNode(SETTING_TILLDRAWERCODE) == null)
        {
            tillDrawerCode = String.Empty;
        }
        else
        {
            tillDrawerCode = node.SelectSingleNode(SETTING_TILLDRAWERCODE).InnerText;
        }


        String currencySymbolCode;
        if (node.SelectSingleNode(SETTING_CURRENCYSYMBOLCODE) == null)
        {
            currencySymbolCode = String.Empty;
        }
        else
        {
            currencySymbolCode = node.SelectSingleNode(SETTING_CURRENCYSYMBOLCODE).InnerText;
        }


        String cutCode;
        if (node.SelectSingleNode(SETTING_RECEIPTCUTCODE) == null)
        {
            cutCode = String.Empty;
        }
        else
        {
            cutCode = node.SelectSingleNode(SETTING_RECEIPTCUTCODE).InnerText;
        }

        String barcodeCode;
        if (node.SelectSingleNode(SETTING_BARCODECODE) == null)
        {
            barcodeCode = String.Empty;
        }
        else
        {
            barcodeCode = node.SelectSingleNode(SETTING_BARCODECODE).InnerText;
        }

        String barcodeEndCode;
        if (node.SelectSingleNode(SETTING_BARCODEENDCODE) == null)
        {
            barcodeEndCode = String.Empty;
        }
        else
        {
            barcodeEndCode = node.SelectSingleNode(SETTING_BARCODEENDCODE).InnerText;
        }

        String weightBoldCode;
        if (node.SelectSingleNode(SETTING_RECEIPTWEIGHTBOLDCODE) == null)
        {
            weightBoldCode = String.Empty;
        }
        else
        {
            weightBoldCode = node.SelectSingleNode(SETTING_RECEIPTWEIGHTBOLDCODE).InnerText;
        }

        String weightNormalCode;
        if (node.SelectSingleNode(SETTING_RECEIPTWEIGHTNORMALCODE) == null)
        {
            weightNormalCode = String.Empty;
        }
        else
        {
            weightNormalCode = node.SelectSingleNode(SETTING_RECEIPTWEIGHTNORMALCODE).InnerText;
        }

        String printLeftCode, printCentreCode;

        if (node.SelectSingleNode(SETTING_RECEIPTPRINTLEFTCODE) == null)
        {
            printLeftCode = String.Empty;
        }
        else
        {
            printLeftCode = node.SelectSingleNode(SETTING_RECEIPTPRINTLEFTCODE).InnerText;
        }

        if (node.SelectSingleNode(SETTING_RECEIPTPRINTCENTRECODE) == null)
        {
            printCentreCode = String.Empty;
        }
        else
        {
            printCentreCode = node.SelectSingleNode(SETTING_RECEIPTPRINTCENTRECODE).InnerText;
        }

        //Codepage may not exist, so setting may not have been provided
        //
        String codePage;
        if (node.SelectSingleNode(SETTING_CodePage) == null)
        {
            codePage = String.Empty;
        }
        else
        {
            codePage = node.SelectSingleNode(SETTING_CodePage).InnerText;
        }

        //UseWindowsDriver may not exist, so setting may not have been provided
        //
        String useWindowsDriver;
        if (node.SelectSingleNode(SETTING_USEWINDOWSDRIVER) == null)
        {
            useWindowsDriver = String.Empty;
        }
        else
        {
            useWindowsDriver = node.SelectSingleNode(SETTING_USEWINDOWSDRIVER).InnerText;
        }

        //QrcodeType may not exist, so setting may not have been provided
        //
        String qrcodeType;
        if (node.SelectSingleNode(SETTING_QRCODETYPE) == null)
        {
            // A missing QRCodeType defaults to "None" and not to an empty string, so the
            // normalisation below always runs.
            qrcodeType = "None";
        }
        else
        {
            qrcodeType = node.SelectSingleNode(SETTING_QRCODETYPE).InnerText;
        }

        //MarginLeft may not exist, so setting may not have been provided
        //
        int marginLeft;
        // For example, a MarginLeft of "12" gives 12, and "-3" gives -3 because negatives parse.
        // "1.5" or "abc" give 0. int.TryParse also accepts surrounding whitespace.
        if (node.SelectSingleNode(SETTING_MARGINLEFT) == null)
        {
            marginLeft = 0;
        }
        else if (!int.TryParse(node.SelectSingleNode(SETTING_MARGINLEFT).InnerText, out marginLeft))
        {
            marginLeft = 0;
        }

        //MarginTop may not exist, so setting may not have been provided
        //
        int marginTop;
        // MarginTop follows the MarginLeft rules: a missing or unparsable value becomes 0.
        if (node.SelectSingleNode(SETTING_MARGINTOP) == null)
        {
            marginTop = 0;
        }
        else if (!int.TryParse(node.SelectSingleNode(SETTING_MARGINTOP).InnerText, out marginTop))
        {
            marginTop = 0;
        }

        // All settings are read first and this single requirement is checked afterwards. Every
        // other receipt setting may be absent even on a validating load, and with validation off
        // an empty WindowsDriver is stored as it is.
        if (validate)
        {
            if (windowsDriver == String.Empty)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_RECEIPT_NODRIVER);
            }
        }

        // The string settings are assigned as read, including empty ones. An absent code setting
        // therefore sets its property to an empty string instead of keeping a value the printer
        // object might already hold.
        receiptPrinter.WindowsDriver = windowsDriver;

        receiptPrinter.NewLineCode = newLineCode;
        receiptPrinter.TillDrawerCode = tillDrawerCode;
        receiptPrinter.CurrencySymbolCode = currencySymbolCode;

        receiptPrinter.ReceiptCutCode = cutCode;
        receiptPrinter.BarcodeCode = barcodeCode;
        receiptPrinter.BarcodeEndCode = barcodeEndCode;

        receiptPrinter.ReceiptWeightBoldCode = weightBoldCode;
        receiptPrinter.ReceiptWeightNormalCode = weightNormalCode;
        receiptPrinter.ReceiptPrintCentreCode = printCentreCode;
        receiptPrinter.ReceiptPrintLeftCode = printLeftCode;

        // Both margins are always assigned, so a missing margin sets 0. CodePage, UseWindowsDriver
        // and QRCodeType below are assigned only when their text is usable.
        receiptPrinter.MarginLeft = marginLeft;
        receiptPrinter.MarginTop = marginTop;

        // set codepage
        if (!string.IsNullOrEmpty(codePage))
        {
            // CodePage is assigned only when it parses as an integer. A missing or bad value
            // leaves whatever code page the printer object already holds.
            if (int.TryParse(codePage, out int codePageValue))
            {
                receiptPrinter.CodePage = codePageValue;
            }
        }

        // UseWindowsDriver
        if (!string.IsNullOrEmpty(useWindowsDriver))
        {
            // bool.TryParse accepts only "true" or "false", in any case. Values such as "Y" or "1"
            // leave the printer's existing setting unchanged.
            if (bool.TryParse(useWindowsDriver, out bool useWindowsDriverValue))
            {
                receiptPrinter.UseWindowsDriver = useWindowsDriverValue;
            }
        }

        // QRCodeType
        if (!string.IsNullOrEmpty(qrcodeType))
        {
            // The match ignores case, but the canonical spelling is stored, so "epson" becomes
            // "Epson". Any value other than Epson or Star is stored as "None".
            if (string.Equals(qrcodeType, "Epson", StringComparison.CurrentCultureIgnoreCase))
            {
                receiptPrinter.QRCodeType = "Epson";
            }
            else if (string.Equals(qrcodeType, "Star", StringComparison.CurrentCultureIgnoreCase))
            {
                receiptPrinter.QRCodeType = "Star";
            }
            else
            {
                // This branch is reached for any other non-empty text, such as "QR". An empty
                // QRCodeType element never gets here: the IsNullOrEmpty test skips the whole
                // block, and the printer keeps its existing QRCodeType.
                receiptPrinter.QRCodeType = "None";
            }
        }

        return receiptPrinter;
    }

    /// <summary>
    /// Builds a card printer. When validating, both WinDriver and TemplateFile must be non-empty,
    /// and WinDriver is checked first.
    /// </summary>
    private static CardPrinter LoadCardPrinter(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        CardPrinter cardPrinter = new DriverCardPrinter();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_CARDPRINTER)
        {
            // As in the receipt printer loader, this mismatch check runs whatever validate is. A
            // card printer entry must be a CardPrinter element even on a lenient load.
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        String winDriver;
        if (node.SelectSingleNode(SETTING_WINDRIVER) == null)
        {
            winDriver = String.Empty;
        }
        else
        {
            winDriver = node.SelectSingleNode(SETTING_WINDRIVER).InnerText;
        }

        String templateFile;
        if (node.SelectSingleNode(SETTING_TEMPLATE_FILE) == null)
        {
            templateFile = String.Empty;
        }
        else
        {
            templateFile = node.SelectSingleNode(SETTING_TEMPLATE_FILE).InnerText;
        }

        // With validation off, both values may be empty and are stored as empty strings. Neither
        // the driver name nor the template path is compared with anything installed or present on
        // disk.
        if (validate)
        {
            if (winDriver == String.Empty)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_CARD_NODRIVER);
            }
        }

        if (validate)
        {
            if (templateFile == String.Empty)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_CARD_NOTEMPLATE);
            }
        }

        cardPrinter.WinDriver = winDriver;
        cardPrinter.TemplateFile = templateFile;

        return cardPrinter;
    }

    /// <summary>
    /// Builds a receipt image printer. Only WinRDriver is read, and it is required when validating.
    /// </summary>
    private static ReceiptImagePrinter LoadReceiptImagePrinter(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        ReceiptImagePrinter receiptPrinter = new DriverReceiptImagePrinter();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_RECEIPTIMAGEPRINTER)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        String winRDriver;
        if (node.SelectSingleNode(SETTING_WINRDRIVER) == null)
        {
            winRDriver = String.Empty;
        }
        else
        {
            winRDriver = node.SelectSingleNode(SETTING_WINRDRIVER).InnerText;
        }

        // WinRDriver is the only setting for this device. With validation off an empty value is
        // stored, and with validation on it is the one reason besides the element name for this
        // loader to fail.
        if (validate)
        {
            if (winRDriver == String.Empty)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_RECEIPTIMAGE_NODRIVER);
            }
        }

        receiptPrinter.WinRDriver = winRDriver;

        return receiptPrinter;
    }

    /// <summary>
    /// Builds a keyboard-wedge barcode scanner. Checks run in this order: element name,
    /// TerminatingCharacter, MaxTimeBetweenKeys present, numeric, then greater than zero.
    /// </summary>
    private static KeyboardWedge LoadKeyboardWedge(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var keyboardWedge = new DriverKeyboardWedge();
        // The value starts at 0 so that a swallowed conversion failure below leaves a defined
        // number behind.
        var maxTimeBetweenKeysValue = 0;

        // validate the node is for the right device
        if (elementName != DEVICETYPE_BARCODESCANNER)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        // The masks and both sentinels are optional in every mode. They are stored exactly as
        // read, and empty text means the element was missing or empty.
        var characterMask = String.Empty;
        if (node.SelectSingleNode(SETTING_CHARACTERMASK) == null)
        {
            characterMask = String.Empty;
        }
        else
        {
            characterMask = node.SelectSingleNode(SETTING_CHARACTERMASK).InnerText;
        }

        var inputMask = String.Empty;
        if (node.SelectSingleNode(SETTING_INPUTMASK) == null)
        {
            inputMask = String.Empty;
        }
        else
        {
            inputMask = node.SelectSingleNode(SETTING_INPUTMASK).InnerText;
        }

        var terminatingCharacter = String.Empty;
        if (node.SelectSingleNode(SETTING_TERMINATINGCHARACTER) == null)
        {
            terminatingCharacter = String.Empty;
        }
        else
        {
            terminatingCharacter = node.SelectSingleNode(SETTING_TERMINATINGCHARACTER).InnerText;
        }

        var maxTimeBetweenKeys = String.Empty;
        if (node.SelectSingleNode(SETTING_MAXTIMEBETWEENKEYS) == null)
        {
            maxTimeBetweenKeys = String.Empty;
        }
        else
        {
            maxTimeBetweenKeys = node.SelectSingleNode(SETTING_MAXTIMEBETWEENKEYS).InnerText;
        }

        var startSentinel = String.Empty;
        if (node.SelectSingleNode(SETTING_KEYBOARDWEDGESTARTSENTINEL) == null)
        {
            startSentinel = String.Empty;
        }
        else
        {
            startSentinel = node.SelectSingleNode(SETTING_KEYBOARDWEDGESTARTSENTINEL).InnerText;
        }

        var endSentinel = String.Empty;
        if (node.SelectSingleNode(SETTING_KEYBOARDWEDGEENDSENTINEL) == null)
        {
            endSentinel = String.Empty;
        }
        else
        {
            endSentinel = node.SelectSingleNode(SETTING_KEYBOARDWEDGEENDSENTINEL).InnerText;
        }

        // The required settings are checked in a fixed order, so an entry missing several of them
        // reports only the first: TerminatingCharacter before MaxTimeBetweenKeys.
        if (validate)
        {
            if (terminatingCharacter == String.Empty)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_KEYBOARDWEDGE_TERMINATING);
            }
        }

        if (validate)
        {
            if (maxTimeBetweenKeys == String.Empty)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS);
            }
        }

        // With validation off, a non-numeric value is swallowed and the value stays 0. For
        // example, "abc" gives MaxTimeBetweenKeys = 0, and "50" gives 50.
        try
        {
            // Convert.ToInt32 throws a FormatException for text such as "5ms" and an
            // OverflowException for values beyond Int32, such as "3000000000". The bare catch
            // below treats both the same way.
            maxTimeBetweenKeysValue = Convert.ToInt32(maxTimeBetweenKeys);
        }
        catch
        {
            if (validate)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS1);
            }
        }

        // Zero or negative is rejected only when validating. Without validation the 0 from a bad
        // or missing value is passed through.
        if (maxTimeBetweenKeysValue <= 0)
        {
            if (validate)
            {
                throw new ConfigurationException("'MaxTimeBetweenKeys' must be greater than zero");
            }
        }

        // ScannerNumber is read after the checks and is never required, so it can be empty even on
        // a validating load.
        var scannerNumber = String.Empty;
        if (node.SelectSingleNode(SETTING_SCANNERNUMBER) == null)
        {
            scannerNumber = String.Empty;
        }
        else
        {
            scannerNumber = node.SelectSingleNode(SETTING_SCANNERNUMBER).InnerText;
        }

        keyboardWedge.CharacterMask = characterMask;
        keyboardWedge.InputMask = inputMask;
        keyboardWedge.TerminatingCharacter = terminatingCharacter;
        keyboardWedge.MaxTimeBetweenKeys = maxTimeBetweenKeysValue;
        keyboardWedge.KeyboardWedgeStartSentinel = startSentinel;
        keyboardWedge.KeyboardWedgeEndSentinel = endSentinel;
        keyboardWedge.ScannerNumber = scannerNumber;

        // Initialize is called only on a validating load, so a non-validating load never touches
        // the device.
        if (validate)
        {
            // Initialize runs after every property above has been set, so it sees the configured
            // values.
            keyboardWedge.Initialize();
        }

        return keyboardWedge;
    }


    /// <summary>
    /// A camera entry with no settings. Only the element name is checked.
    /// </summary>
    private static PhotoSelector LoadPhotoSelector(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        // There are no settings to read, so the result is the same whether or not validation is
        // on. The element name is the only thing that can fail.
        PhotoSelector photoSelector = new DriverPhotoSelector();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_CAMERA)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        return photoSelector;
    }

    /// <summary>
    /// Builds a Video for Windows camera. Numeric settings are converted with Convert.ToInt32, so a
    /// non-numeric value throws whatever the value of validate.
    /// </summary>
    private static Vfw LoadVfw(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        Vfw vfw = new DriverVfw();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_CAMERA)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        var vfwDeviceNumber = String.Empty;
        if (node.SelectSingleNode(SETTING_VFWDEVICE) == null)
        {
            vfwDeviceNumber = String.Empty;
        }
        else
        {
            vfwDeviceNumber = node.SelectSingleNode(SETTING_VFWDEVICE).InnerText;
        }

        // A missing FrameRate defaults to "0", so FrameRate is always assigned. An empty FrameRate
        // element skips the assignment and keeps the driver default.
        var frameRate = "0";
        if (node.SelectSingleNode(SETTING_FRAMERATE) == null)
        {
            frameRate = "0";
        }
        else
        {
            frameRate = node.SelectSingleNode(SETTING_FRAMERATE).InnerText;
        }

        var resolutionX = String.Empty;
        if (node.SelectSingleNode(SETTING_RESOLUTIONX) == null)
        {
            resolutionX = String.Empty;
        }
        else
        {
            resolutionX = node.SelectSingleNode(SETTING_RESOLUTIONX).InnerText;
        }

        var resolutionY = String.Empty;
        if (node.SelectSingleNode(SETTING_RESOLUTIONY) == null)
        {
            resolutionY = String.Empty;
        }
        else
        {
            resolutionY = node.SelectSingleNode(SETTING_RESOLUTIONY).InnerText;
        }

        var viewFinderWidth = String.Empty;
        if (node.SelectSingleNode(SETTING_VIEWFINDERWIDTH) == null)
        {
            viewFinderWidth = String.Empty;
        }
        else
        {
            viewFinderWidth = node.SelectSingleNode(SETTING_VIEWFINDERWIDTH).InnerText;
        }

        var viewFinderHeight = String.Empty;
        if (node.SelectSingleNode(SETTING_VIEWFINDERHEIGHT) == null)
        {
            viewFinderHeight = String.Empty;
        }
        else
        {
            viewFinderHeight = node.SelectSingleNode(SETTING_VIEWFINDERHEIGHT).InnerText;
        }

        // DisplayViewFinder and AutoReset stay as text here. The empty string left by a missing
        // setting matches neither accepted value below, so it gives false.
        var displayViewFinder = String.Empty;
        if (node.SelectSingleNode(SETTING_DISPLAYVIEWFINDER) == null)
        {
            displayViewFinder = String.Empty;
        }
        else
        {
            displayViewFinder = node.SelectSingleNode(SETTING_DISPLAYVIEWFINDER).InnerText;
        }

        var autoReset = String.Empty;
        if (node.SelectSingleNode(SETTING_AUTORESET) == null)
        {
            autoReset = String.Empty;
        }
        else
        {
            autoReset = node.SelectSingleNode(SETTING_AUTORESET).InnerText;
        }

        // Settings that are absent or empty keep the driver's own defaults. Only settings that are
        // present are converted and assigned.
        if (vfwDeviceNumber != String.Empty)
        {
            // For example, a VfwDeviceNumber of "1" sets 1. "one" throws a FormatException, which
            // the main catch reports as a configuration error for the whole file.
            vfw.VfwDeviceNumber = Convert.ToInt32(vfwDeviceNumber);
        }

        if (frameRate != String.Empty)
        {
            vfw.FrameRate = Convert.ToInt32(frameRate);
        }

        if (resolutionX != String.Empty)
        {
            vfw.ResolutionWidth = Convert.ToInt32(resolutionX);
        }

        if (resolutionY != String.Empty)
        {
            vfw.ResolutionHeight = Convert.ToInt32(resolutionY);
        }

        if (viewFinderWidth != String.Empty)
        {
            vfw.ViewFinderWidth = Convert.ToInt32(viewFinderWidth);
        }

        if (viewFinderHeight != String.Empty)
        {
            vfw.ViewFinderHeight = Convert.ToInt32(viewFinderHeight);
        }

        // Only "Y" or "TRUE", in any case, turn the viewfinder on. "yes", "1" or a missing setting
        // give false.
        if ((displayViewFinder.ToUpper() == "Y") || (displayViewFinder.ToUpper() == "TRUE"))
        {
            // ToUpper uses the current culture before the comparison, so "y", "Y", "true" and
            // "True" all reach this branch.
            vfw.DisplayViewFinder = true;
        }
        else
        {
            vfw.DisplayViewFinder = false;
        }

        // Same rule as DisplayViewFinder: only "Y" or "TRUE" enable AutoReset.
        if ((autoReset.ToUpper() == "Y") || (autoReset.ToUpper() == "TRUE"))
        {
            vfw.AutoReset = true;
        }
        else
        {
            vfw.AutoReset = false;
        }

        return vfw;
    }

    /// <summary>
    /// A WIA camera with no settings. Only the element name is checked.
    /// </summary>
    private static Wia LoadWia(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        // The WIA driver is built with no settings. The element name check below is this loader's
        // only failure path.
        Wia wia = new DriverWia();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_CAMERA)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        return wia;
    }

    /// <summary>
    /// Builds a till drawer that hangs off another device. When validating, ParentId is checked
    /// before the element name, so a mismatched element without a ParentId reports the missing
    /// parent.
    /// </summary>
    private static DaisyChainedTillDrawer LoadDaisyChainedTillDrawer(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        // No settings are read for this drawer. Its link to another device comes only from the
        // ParentId attribute, which the main loop converts and stores.
        DaisyChainedTillDrawer daisyChainedTillDrawer = new DriverDaisyChainedTillDrawer();

        if (validate)
        {
            // Only the attribute's presence is tested here, and the main loop later throws if its
            // value is not numeric. With validation off, the attribute may be absent, and the main
            // loop then stores -1.
            if (node.Attributes[ATTRIBUTE_PARENTID] == null)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOPARENT.Format(elementName));
            }
        }

        // validate the node is for the right device
        if (elementName != DEVICETYPE_TILLDRAWER)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        return daisyChainedTillDrawer;
    }

    /// <summary>
    /// Builds a serial till drawer. PortName and PopCode are optional here and default to empty
    /// strings.
    /// </summary>
    private static SerialTillDrawer LoadSerialTillDrawer(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        SerialTillDrawer serialTillDrawer = new DriverSerialTillDrawer();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_TILLDRAWER)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        // Neither setting is required in any mode. An entry with only Id and Driver loads with an
        // empty PortName and PopCode.
        String portName;
        if (node.SelectSingleNode(SETTING_PORTNAME) == null)
        {
            portName = String.Empty;
        }
        else
        {
            portName = node.SelectSingleNode(SETTING_PORTNAME).InnerText;
        }

        String popCode;
        if (node.SelectSingleNode(SETTING_POPCODE) == null)
        {
            popCode = String.Empty;
        }
        else
        {
            popCode = node.SelectSingleNode(SETTING_POPCODE).InnerText;
        }

        serialTillDrawer.PortName = portName;
        serialTillDrawer.PopCode = popCode;

        return serialTillDrawer;
    }

    /// <summary>
    /// Builds a gate controller.
    /// </summary>
    private static Nortech LoadNortech(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        Nortech nortech = new DriverNortech();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_GATECONTROLLER)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        // PortName and GateList are optional and stored as read. GateList stays one string and is
        // not split or checked here.
        String portName;
        if (node.SelectSingleNode(SETTING_PORTNAME) == null)
        {
            portName = String.Empty;
        }
        else
        {
            portName = node.SelectSingleNode(SETTING_PORTNAME).InnerText;
        }

        nortech.PortName = portName;

        String gateList;
        if (node.SelectSingleNode(SETTING_GATELIST) == null)
        {
            gateList = String.Empty;
        }
        else
        {
            gateList = node.SelectSingleNode(SETTING_GATELIST).InnerText;
        }

        nortech.GateList = gateList;

        String gateOpenTime;
        if (node.SelectSingleNode(SETTING_GATEOPENTIME) == null)
        {
            // A missing GateOpenTime defaults to "0". An empty or non-numeric GateOpenTime element
            // makes Convert.ToInt32 throw even with validation off.
            gateOpenTime = "0";
        }
        else
        {
            gateOpenTime = node.SelectSingleNode(SETTING_GATEOPENTIME).InnerText;
        }

        // For example, a GateOpenTime of "5" sets 5, and a missing one sets 0. "five" throws and
        // aborts the load even when validation is off.
        nortech.GateOpenTime = Convert.ToInt32(gateOpenTime);

        return nortech;
    }

    /// <summary>
    /// Builds a payment device. IpPort and Timeout go through Convert.ToInt32 without any guard, so
    /// a missing, empty or non-numeric value fails the load even when validation is off.
    /// </summary>
    private static Ocius LoadOcius(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        Ocius ocius = new DriverOcius();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_PAYMENTDEVICE)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        // IpAddress is stored without any check, empty or not, in both modes.
        String ipAddress;
        if (node.SelectSingleNode(SETTING_IPADDRESS) == null)
        {
            ipAddress = String.Empty;
        }
        else
        {
            ipAddress = node.SelectSingleNode(SETTING_IPADDRESS).InnerText;
        }

        ocius.IpAddress = ipAddress;

        String ipPort;
        if (node.SelectSingleNode(SETTING_IPPORT) == null)
        {
            ipPort = String.Empty;
        }
        else
        {
            ipPort = node.SelectSingleNode(SETTING_IPPORT).InnerText;
        }

        // A missing IpPort leaves an empty string, and converting it throws a FormatException.
        ocius.IpPort = Convert.ToInt32(ipPort);

        String timeout;
        if (node.SelectSingleNode(SETTING_TIMEOUT) == null)
        {
            timeout = String.Empty;
        }
        else
        {
            timeout = node.SelectSingleNode(SETTING_TIMEOUT).InnerText;
        }

        // Timeout follows the IpPort rule: it must be present and numeric even with validation
        // off. The error that reaches the caller is the FormatException's own message, which does
        // not name the setting.
        ocius.Timeout = Convert.ToInt32(timeout);

        String logfile;
        if (node.SelectSingleNode(SETTING_LOGFILE) == null)
        {
            logfile = String.Empty;
        }
        else
        {
            logfile = node.SelectSingleNode(SETTING_LOGFILE).InnerText;
        }

        ocius.Logfile = logfile;

        return ocius;
    }

    /// <summary>
    /// Builds a serial-port barcode reader. It reads MaxTimeBetweenChars but reports errors with
    /// the MaxTimeBetweenKeys messages used by the keyboard wedge.
    /// </summary>
    private static SerialPortBarcodeReader LoadSerialPortBarcodeReader(
        XmlNode node,
        Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var driverSerialPortBarcodeReader = new DriverSerialPortBarcodeReader();

        // This holds the converted MaxTimeBetweenChars value. Starting at 0 means that a swallowed
        // conversion failure leaves 0.
        var maxTimeBetweenKeysValue = 0;

        // validate the node is for the right device
        if (elementName != DEVICETYPE_BARCODESCANNER)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        var portName = String.Empty;
        if (node.SelectSingleNode(SETTING_PORTNAME) == null)
        {
            portName = String.Empty;
        }
        else
        {
            portName = node.SelectSingleNode(SETTING_PORTNAME).InnerText;
        }

        // Unlike in the keyboard wedge loader, TerminatingCharacter is optional here even when
        // validating, and an empty value is stored.
        var terminatingCharacter = String.Empty;
        if (node.SelectSingleNode(SETTING_TERMINATINGCHARACTER) == null)
        {
            terminatingCharacter = String.Empty;
        }
        else
        {
            terminatingCharacter = node.SelectSingleNode(SETTING_TERMINATINGCHARACTER).InnerText;
        }

        var maxTimeBetweenChars = String.Empty;
        if (node.SelectSingleNode(SETTING_MAXTIMEBETWEENCHARS) == null)
        {
            maxTimeBetweenChars = String.Empty;
        }
        else
        {
            maxTimeBetweenChars = node.SelectSingleNode(SETTING_MAXTIMEBETWEENCHARS).InnerText;
        }

        var startSentinel = String.Empty;
        if (node.SelectSingleNode(SETTING_SERIALPORTSTARTSENTINEL) == null)
        {
            startSentinel = String.Empty;
        }
        else
        {
            startSentinel = node.SelectSingleNode(SETTING_SERIALPORTSTARTSENTINEL).InnerText;
        }

        var endSentinel = String.Empty;
        if (node.SelectSingleNode(SETTING_SERIALPORTENDSENTINEL) == null)
        {
            endSentinel = String.Empty;
        }
        else
        {
            endSentinel = node.SelectSingleNode(SETTING_SERIALPORTENDSENTINEL).InnerText;
        }

        // ScannerNumberSeparator and ScannerNumber are optional and passed through as text, with
        // no check that they fit together.
        var separator = String.Empty;
        if (node.SelectSingleNode(SETTING_SCANNERNUMBER_SEP) == null)
        {
            separator = String.Empty;
        }
        else
        {
            separator = node.SelectSingleNode(SETTING_SCANNERNUMBER_SEP).InnerText;
        }

        var scannerNumber = String.Empty;
        if (node.SelectSingleNode(SETTING_SCANNERNUMBER) == null)
        {
            scannerNumber = String.Empty;
        }
        else
        {
            scannerNumber = node.SelectSingleNode(SETTING_SCANNERNUMBER).InnerText;
        }

        var isMemberNoText = String.Empty;
        var isMemberNo = false;

        if (node.SelectSingleNode(SETTING_ISMEMBERNO) == null)
        {
            isMemberNoText = String.Empty;
        }
        else
        {
            isMemberNoText = node.SelectSingleNode(SETTING_ISMEMBERNO).InnerText;
        }

        // Only "true" or "false", in any case, are recognised. Anything else, including a missing
        // setting, means false.
        if (!bool.TryParse(isMemberNoText, out isMemberNo))
        {
            isMemberNo = false;
        }

        // When validating, the checks run in this order: element name, MaxTimeBetweenChars
        // present, numeric, then greater than zero.
        if (validate)
        {
            if (maxTimeBetweenChars == String.Empty)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS);
            }
        }

        // With validation off, a non-numeric value leaves 0 in place and is not reported.
        try
        {
            maxTimeBetweenKeysValue = Convert.ToInt32(maxTimeBetweenChars);
        }
        catch
        {
            if (validate)
            {
                throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS1);
            }
        }

        // For example, "0" or "-10" is rejected when validating and stored as given otherwise,
        // while "25" stores 25.
        if (maxTimeBetweenKeysValue <= 0)
        {
            if (validate)
            {
                throw new ConfigurationException("'MaxTimeBetweenKeys' must be greater than zero");
            }
        }

        // Unlike the keyboard wedge loader, this loader never calls Initialize. The reader is
        // returned configured but not started.
        driverSerialPortBarcodeReader.PortName = portName;

        driverSerialPortBarcodeReader.TerminatingCharacter = terminatingCharacter;
        driverSerialPortBarcodeReader.MaxTimeBetweenChars = maxTimeBetweenKeysValue;
        driverSerialPortBarcodeReader.SerialPortStartSentinel = startSentinel;
        driverSerialPortBarcodeReader.SerialPortEndSentinel = endSentinel;
        driverSerialPortBarcodeReader.ScannerNumberSeparator = separator;
        driverSerialPortBarcodeReader.ScannerNumber = scannerNumber;
        driverSerialPortBarcodeReader.IsMemberNo = isMemberNo;

        return driverSerialPortBarcodeReader;
    }

    /// <summary>
    /// Load the pelnorex settings from the node
    /// </summary>
    private static Drivers.DriverPelnorex LoadPelnorex(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var result = new Drivers.DriverPelnorex();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_PELNOREX)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        string port = string.Empty;
        // portValue stays 0 unless Port parses, because int.TryParse also writes 0 when it fails.
        int portValue = 0;
        if (node.SelectSingleNode(SETTING_PORT) == null)
        { port = String.Empty; }
        else
        { port = node.SelectSingleNode(SETTING_PORT).InnerText; }

        string ipAddress = string.Empty;
        if (node.SelectSingleNode(SETTING_IPADDRESS) == null)
        { ipAddress = String.Empty; }
        else
        { ipAddress = node.SelectSingleNode(SETTING_IPADDRESS).InnerText; }

        string password = string.Empty;
        if (node.SelectSingleNode(SETTING_PASSWORD) == null)
        { password = String.Empty; }
        else
        { password = node.SelectSingleNode(SETTING_PASSWORD).InnerText; }

        string textLockerInUse = string.Empty;
        if (node.SelectSingleNode(SETTING_TEXTLOCKERINUSE) == null)
        { textLockerInUse = String.Empty; }
        else
        { textLockerInUse = node.SelectSingleNode(SETTING_TEXTLOCKERINUSE).InnerText; }

        string textAccessDenied = string.Empty;
        if (node.SelectSingleNode(SETTING_TEXTACCESSDENIED) == null)
        { textAccessDenied = String.Empty; }
        else
        { textAccessDenied = node.SelectSingleNode(SETTING_TEXTACCESSDENIED).InnerText; }

        string textEntryAllowed = string.Empty;
        if (node.SelectSingleNode(SETTING_TEXTENTRYALLOWED) == null)
        { textEntryAllowed = String.Empty; }
        else
        { textEntryAllowed = node.SelectSingleNode(SETTING_TEXTENTRYALLOWED).InnerText; }

        string textExitAllowed = string.Empty;
        if (node.SelectSingleNode(SETTING_TEXTEXITALLOWED) == null)
        { textExitAllowed = String.Empty; }
        else
        { textExitAllowed = node.SelectSingleNode(SETTING_TEXTEXITALLOWED).InnerText; }

        // IpAddress must be configured
        if (string.IsNullOrEmpty(ipAddress))
        {
            if (validate)
            {
                throw new ConfigurationException("'IpAddress' must be provided");
            }
        }

        // Port must be numeric
        if (string.IsNullOrEmpty(port) || !int.TryParse(port, out portValue))
        {
            if (validate)
            {
                throw new ConfigurationException("Valid 'Port' must be provided");
            }
        }

        // Port, IpAddress and Password are always assigned, even as empty or 0 with validation
        // off. Password is never required in either mode.
        result.Port = portValue;
        result.IpAddress = ipAddress;
        result.Password = password;

        // The display texts are assigned only when non-empty, so unset texts keep the driver's
        // defaults.
        if (textAccessDenied != String.Empty)
        {
            result.TextAccessDenied = textAccessDenied;
        }

        if (textEntryAllowed != String.Empty)
        {
            result.TextEntryAllowed = textEntryAllowed;
        }

        if (textLockerInUse != String.Empty)
        {
            result.TextLockerInUse = textLockerInUse;
        }

        if (textExitAllowed != String.Empty)
        {
            result.TextExitAllowed = textExitAllowed;
        }

        return result;
    }

    /// <summary>
    /// An unsupported driver
    /// </summary>
    private static void LoadNoire(XmlNode node)
    {
        // The node is not read. Any entry naming this driver fails the whole load whatever
        // validate is.
        throw new ConfigurationException("'DriverNoire' not supported");
    }

    /// <summary>
    /// An unsupported driver
    /// </summary>
    private static void LoadMoneris(XmlNode node)
    {
        // This loader always throws, so a Moneris entry can never be loaded.
        throw new ConfigurationException("'Moneris' not supported");
    }

    /// <summary>
    /// An unsupported driver
    /// </summary>
    private static void LoadMonerisCloud(XmlNode node)
    {
        // This loader always throws, so a MonerisCloud entry can never be loaded.
        throw new ConfigurationException("'DriverMonerisCloud' not supported");
    }

    /// <summary>
    /// Load the paxton settings from the node
    /// </summary>
    private static Devices.Paxton LoadPaxton(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var result = new DriverPaxton();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_PAXTON)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        // When validating, Host, Port, LoginName and Password are required. They are checked in
        // that order after all settings have been read, so only the first missing one is reported.
        string host = string.Empty;
        if (node.SelectSingleNode(SETTING_Host) == null)
        {
            host = String.Empty;
        }
        else
        {
            host = node.SelectSingleNode(SETTING_Host).InnerText;
        }

        string port = string.Empty;
        if (node.SelectSingleNode(SETTING_PORT) == null)
        {
            port = String.Empty;
        }
        else
        {
            port = node.SelectSingleNode(SETTING_PORT).InnerText;
        }

        string loginName = string.Empty;
        if (node.SelectSingleNode(SETTING_LOGINNAME) == null)
        {
            loginName = String.Empty;
        }
        else
        {
            loginName = node.SelectSingleNode(SETTING_LOGINNAME).InnerText;
        }

        string password = string.Empty;
        if (node.SelectSingleNode(SETTING_PASSWORD) == null)
        {
            password = String.Empty;
        }
        else
        {
            password = node.SelectSingleNode(SETTING_PASSWORD).InnerText;
        }

        string gateList = string.Empty;
        if (node.SelectSingleNode(SETTING_GATELIST) == null)
        {
            gateList = String.Empty;
        }
        else
        {
            gateList = node.SelectSingleNode(SETTING_GATELIST).InnerText;
        }

        string gateOpenTime = string.Empty;
        if (node.SelectSingleNode(SETTING_GATEOPENTIME) == null)
        {
            // A missing GateOpenTime defaults to "0", which is then not assigned because only
            // positive values are.
            gateOpenTime = "0";
        }
        else
        {
            gateOpenTime = node.SelectSingleNode(SETTING_GATEOPENTIME).InnerText;
        }

        string logFile = string.Empty;
        if (node.SelectSingleNode(SETTING_LOGFILE) == null)
        {
            logFile = string.Empty;
        }
        else
        {
            logFile = node.SelectSingleNode(SETTING_LOGFILE).InnerText;
        }

        // Logfile is assigned before the checks. If a later check throws, the partly filled object
        // is dropped along with the exception.
        result.Logfile = logFile;

        // Host IP must be configured
        if (string.IsNullOrEmpty(host))
        {
            if (validate)
            {
                throw new ConfigurationException("Paxton - 'Host' must be provided");
            }
        }

        // Port must numeric
        int portValue = 0;
        // With validation off, a bad Port leaves portValue at 0. TryParse writes 0 on failure.
        if (string.IsNullOrEmpty(port) || !int.TryParse(port, out portValue))
        {
            if (validate)
            {
                throw new ConfigurationException("Paxton - 'Port' must be Numeric");
            }
        }

        // Login Name must be configured
        if (string.IsNullOrEmpty(loginName))
        {
            if (validate)
            {
                throw new ConfigurationException("Paxton - 'LoginName' must be provided");
            }
        }

        // Password must be configured
        if (string.IsNullOrEmpty(password))
        {
            if (validate)
            {
                throw new ConfigurationException("Paxton - 'Password' must be provided");
            }
        }

        // GateOpenTime is assigned only when it parses to more than 0. Zero, a negative value or,
        // without validation, an unparsable value keeps the driver's default.
        int gateOpenValue = 0;
        if (!string.IsNullOrEmpty(gateOpenTime) && !int.TryParse(gateOpenTime, out gateOpenValue))
        {
            // Only a non-empty value that fails to parse reaches this check. For example, "ten"
            // fails a validating load, while "-5" parses and is then ignored by the positive-value
            // test.
            if (validate)
            {
                throw new ConfigurationException("Paxton - 'GateOpenTime' must be Numeric");
            }
        }

        // With validation off, an empty Host, LoginName or Password is stored as it is, and Port
        // is 0 when it did not parse.
        result.Host = host;
        result.Port = portValue;
        result.LoginName = loginName;
        result.Password = password;
        // For example, "30" sets GateOpenTime to 30, while "0", "-5", an empty element or a
        // missing setting leave the driver's default.
        if (gateOpenValue > 0)
        {
            result.GateOpenTime = gateOpenValue;
        }

        return result;
    }

    /// <summary>
    /// Load the CapitaPinpad settings from the node
    /// </summary>
    private static CapitaPinpad LoadCapitaPinpad(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var result = new DriverCapitaPinpad();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_CAPITAPINPAD)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        // When validating, all three connection settings are required, checked in the order URL,
        // address, port. Logfile is optional in both modes.
        string smartGatewayServiceUrl = string.Empty;
        if (node.SelectSingleNode(SETTING_SMARTGATEWAYSERVICEURL) == null)
        {
            smartGatewayServiceUrl = String.Empty;
        }
        else
        {
            smartGatewayServiceUrl = node.SelectSingleNode(SETTING_SMARTGATEWAYSERVICEURL).InnerText;
        }

        string smartClientAddress = string.Empty;
        if (node.SelectSingleNode(SETTING_SMARTCLIENTADDRESS) == null)
        {
            smartClientAddress = String.Empty;
        }
        else
        {
            smartClientAddress = node.SelectSingleNode(SETTING_SMARTCLIENTADDRESS).InnerText;
        }

        string smartClientPort = string.Empty;
        if (node.SelectSingleNode(SETTING_SMARTCLIENTPORT) == null)
        {
            smartClientPort = String.Empty;
        }
        else
        {
            smartClientPort = node.SelectSingleNode(SETTING_SMARTCLIENTPORT).InnerText;
        }

        string logFile = string.Empty;
        if (node.SelectSingleNode(SETTING_LOGFILE) == null)
        {
            logFile = String.Empty;
        }
        else
        {
            logFile = node.SelectSingleNode(SETTING_LOGFILE).InnerText;
        }

        // The URL is tested only for emptiness. Its format is not checked here.
        if (string.IsNullOrEmpty(smartGatewayServiceUrl))
        {
            if (validate)
            {
                throw new ConfigurationException("CapitaPinpad - 'SmartGatewayServiceUrl' must be provided");
            }
        }

        if (string.IsNullOrEmpty(smartClientAddress))
        {
            if (validate)
            {
                throw new ConfigurationException("CapitaPinpad - 'SmartClientAddress' must be provided");
            }
        }

        int smartClientPortValue = 0;
        // With validation off, a missing or bad SmartClientPort leaves 0, and the check below then
        // skips the assignment.
        if (string.IsNullOrEmpty(smartClientPort) || !int.TryParse(smartClientPort, out smartClientPortValue))
        {
            if (validate)
            {
                throw new ConfigurationException("CapitaPinpad - 'SmartClientPort' must be Numeric");
            }
        }

        // Both strings are stored even when empty, which can happen only with validation off.
        result.SmartGatewayServiceUrl = smartGatewayServiceUrl;
        result.SmartClientAddress = smartClientAddress;
        result.Logfile = logFile;
        // A port of 0 or less is not assigned, so the driver's own default port stays in effect.
        if (smartClientPortValue > 0)
        {
            result.SmartClientPort = smartClientPortValue;
        }

        return result;
    }

    /// <summary>
    /// Load a Gate Kicker device from a given configuration
    /// </summary>
    private static GateKicker LoadGateKicker(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var result = new DriverGateKicker();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_GATEKICKER)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        string portName = string.Empty;
        if (node.SelectSingleNode(SETTING_PORTNAME) == null)
        {
            portName = String.Empty;
        }
        else
        {
            portName = node.SelectSingleNode(SETTING_PORTNAME).InnerText;
        }

        // This check runs straight after the read, so a missing PortName is reported before
        // GateNumber is even looked up.
        if (string.IsNullOrEmpty(portName))
        {
            if (validate)
            {
                throw new ConfigurationException("GateKicker - 'PortName' must be provided");
            }
        }

        string gateNumber = string.Empty;
        if (node.SelectSingleNode(SETTING_GATENUMBER) == null)
        {
            gateNumber = String.Empty;
        }
        else
        {
            gateNumber = node.SelectSingleNode(SETTING_GATENUMBER).InnerText;
        }

        if (string.IsNullOrEmpty(gateNumber))
        {
            if (validate)
            {
                throw new ConfigurationException("GateKicker - 'GateNumber' must be provided");
            }
        }

        result.PortName = portName;
        // GateNumber is kept as text and does not have to be numeric in either mode.
        result.GateNumber = gateNumber;

        return result;
    }

    /// <summary>
    /// Load a Gate Kicker Multi device from a given configuration
    /// </summary>
    private static GateKickerMulti LoadGateKickerMulti(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var result = new DriverGateKickerMulti();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_GATEKICKERMULTI)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        // PortName is the only setting read, and it is required only when validating.
        string portName = string.Empty;
        if (node.SelectSingleNode(SETTING_PORTNAME) == null)
        {
            portName = String.Empty;
        }
        else
        {
            portName = node.SelectSingleNode(SETTING_PORTNAME).InnerText;
        }

        if (string.IsNullOrEmpty(portName))
        {
            if (validate)
            {
                throw new ConfigurationException("GateKicker - 'PortName' must be provided");
            }
        }

        result.PortName = portName;

        return result;
    }

    /// <summary>
    /// Load the chase pinpad from a given configuration
    /// </summary>
    private static ChasePinpad LoadChasePinpad(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var driverChasePinpad = new DriverChasePinpad();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_CHASEPINPAD)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        // The shape matches the Ocius loader: IpAddress is unchecked, IpPort and Timeout are
        // converted without a guard, and Logfile is optional.
        String ipAddress;
        if (node.SelectSingleNode(SETTING_IPADDRESS) == null)
        {
            ipAddress = String.Empty;
        }
        else
        {
            ipAddress = node.SelectSingleNode(SETTING_IPADDRESS).InnerText;
        }

        driverChasePinpad.IpAddress = ipAddress;

        String ipPort;
        if (node.SelectSingleNode(SETTING_IPPORT) == null)
        {
            ipPort = String.Empty;
        }
        else
        {
            ipPort = node.SelectSingleNode(SETTING_IPPORT).InnerText;
        }

        // A missing or empty IpPort throws a FormatException here whatever validate is, and that
        // aborts the load. A value such as "8080" gives 8080.
        driverChasePinpad.IpPort = Convert.ToInt32(ipPort);

        String timeout;
        if (node.SelectSingleNode(SETTING_TIMEOUT) == null)
        {
            timeout = String.Empty;
        }
        else
        {
            timeout = node.SelectSingleNode(SETTING_TIMEOUT).InnerText;
        }

        // Timeout must also be a valid integer in every mode, or the whole load fails.
        driverChasePinpad.Timeout = Convert.ToInt32(timeout);

        String logfile;
        if (node.SelectSingleNode(SETTING_LOGFILE) == null)
        {
            logfile = String.Empty;
        }
        else
        {
            logfile = node.SelectSingleNode(SETTING_LOGFILE).InnerText;
        }

        driverChasePinpad.Logfile = logfile;

        return driverChasePinpad;
    }

    /// <summary>
    /// Load and configure the direct show driver
    /// </summary>
    /// <exception cref="ConfigurationException"></exception>
    private static DirectShow LoadDirectShow(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        DirectShow directShow = new DriverDirectShow();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_CAMERA)
        {
            throw new ConfigurationException(DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName));
        }

        // Settings that are absent or empty are skipped, so the driver's own defaults stay in
        // place. Values that are present must convert, or the load fails in either mode.
        var videoDeviceNumber = String.Empty;
        if (node.SelectSingleNode(SETTING_VIDEODEVICE) == null)
        {
            videoDeviceNumber = String.Empty;
        }
        else
        {
            videoDeviceNumber = node.SelectSingleNode(SETTING_VIDEODEVICE).InnerText;
        }

        var videoBitsPerPixel = String.Empty;
        if (node.SelectSingleNode(SETTING_VideoBitsPerPixel) == null)
        {
            videoBitsPerPixel = String.Empty;
        }
        else
        {
            videoBitsPerPixel = node.SelectSingleNode(SETTING_VideoBitsPerPixel).InnerText;
        }

        var resolutionX = String.Empty;
        if (node.SelectSingleNode(SETTING_RESOLUTIONX) == null)
        {
            resolutionX = String.Empty;
        }
        else
        {
            resolutionX = node.SelectSingleNode(SETTING_RESOLUTIONX).InnerText;
        }

        var resolutionY = String.Empty;
        if (node.SelectSingleNode(SETTING_RESOLUTIONY) == null)
        {
            resolutionY = String.Empty;
        }
        else
        {
            resolutionY = node.SelectSingleNode(SETTING_RESOLUTIONY).InnerText;
        }

        if (videoDeviceNumber != String.Empty)
        {
            directShow.VideoDeviceNumber = Convert.ToInt32(videoDeviceNumber);
        }

        if (resolutionX != String.Empty)
        {
            directShow.ResolutionWidth = Convert.ToInt32(resolutionX);
        }

        if (resolutionY != String.Empty)
        {
            directShow.ResolutionHeight = Convert.ToInt32(resolutionY);
        }

        if (videoBitsPerPixel != String.Empty)
        {
            // VideoBitsPerPixel is a 16-bit value. Anything outside -32768 to 32767 throws an
            // OverflowException.
            directShow.VideoBitsPerPixel = Convert.ToInt16(videoBitsPerPixel);
        }

        return directShow;
    }

    /// <summary>
    /// Load and configure the DocumentScanner driver
    /// </summary>
    /// <exception cref="ConfigurationException"></exception>
    private static DriverDocumentScanner LoadDocumentScanner(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        // This loader reads the same four settings as the DirectShow loader under the same rules,
        // but it requires a DocumentScanner element instead of Camera.
        var documentScanner = new DriverDocumentScanner();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_DocumentScanner)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        var videoDeviceNumber = String.Empty;
        if (node.SelectSingleNode(SETTING_VIDEODEVICE) == null)
        {
            videoDeviceNumber = String.Empty;
        }
        else
        {
            videoDeviceNumber = node.SelectSingleNode(SETTING_VIDEODEVICE).InnerText;
        }

        var videoBitsPerPixel = String.Empty;
        if (node.SelectSingleNode(SETTING_VideoBitsPerPixel) == null)
        {
            videoBitsPerPixel = String.Empty;
        }
        else
        {
            videoBitsPerPixel = node.SelectSingleNode(SETTING_VideoBitsPerPixel).InnerText;
        }

        var resolutionX = String.Empty;
        if (node.SelectSingleNode(SETTING_RESOLUTIONX) == null)
        {
            resolutionX = String.Empty;
        }
        else
        {
            resolutionX = node.SelectSingleNode(SETTING_RESOLUTIONX).InnerText;
        }

        var resolutionY = String.Empty;
        if (node.SelectSingleNode(SETTING_RESOLUTIONY) == null)
        {
            resolutionY = String.Empty;
        }
        else
        {
            resolutionY = node.SelectSingleNode(SETTING_RESOLUTIONY).InnerText;
        }

        if (videoDeviceNumber != String.Empty)
        {
            documentScanner.VideoDeviceNumber = Convert.ToInt32(videoDeviceNumber);
        }

        if (resolutionX != String.Empty)
        {
            documentScanner.ResolutionWidth = Convert.ToInt32(resolutionX);
        }

        if (resolutionY != String.Empty)
        {
            documentScanner.ResolutionHeight = Convert.ToInt32(resolutionY);
        }

        if (videoBitsPerPixel != String.Empty)
        {
            // Convert.ToInt16 throws an OverflowException above 32767, for example for "40000",
            // and that fails the whole load.
            documentScanner.VideoBitsPerPixel = Convert.ToInt16(videoBitsPerPixel);
        }

        return documentScanner;
    }

    /// <summary>
    /// An unsupported driver
    /// </summary>
    private static void LoadPaymentExpressPinpad(XmlNode node)
    {
        throw new ConfigurationException("'Moneris' not supported");
    }

    /// <summary>
    /// Load and configure the bar tender printer
    /// </summary>
    /// <exception cref="ConfigurationException"></exception>
    private static BarTender LoadBarTender(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var barTender = new DriverBarTender();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_BARTENDER)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        string directory;
        if (node.SelectSingleNode(SETTING_DIRECTORY) == null)
        {
            directory = String.Empty;
        }
        else
        {
            directory = node.SelectSingleNode(SETTING_DIRECTORY).InnerText;
        }

        // The directory text is tested only for emptiness. Whether it exists on disk is not
        // checked here.
        if (validate)
        {
            if (directory == String.Empty)
            {
                throw new ConfigurationException("Bar Tender Printer - 'Directory is required'");
            }
        }

        barTender.Directory = directory;

        return barTender;
    }

    /// <summary>
    /// Load the global payment pinpad
    /// </summary>
    /// <exception cref="ConfigurationException"></exception>
    private static GlobalPaymentsUKPinpad LoadGlobalPaymentsUKPinpad(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var globalPayment = new DriverGlobalPaymentsUKPinpad();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_GlobalPaymentsUK)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        // IpPort is the only required setting, and no IP address is read by this loader.
        string ipPortString;
        if (node.SelectSingleNode(SETTING_IPPORT) == null)
        {
            ipPortString = String.Empty;
        }
        else
        {
            ipPortString = node.SelectSingleNode(SETTING_IPPORT).InnerText;
        }

        if (validate)
        {
            if (ipPortString == String.Empty)
            {
                throw new ConfigurationException("Global Payments UK - 'Port No is required'");
            }
        }

        // With validation off, a missing or bad port leaves ipPort at 0, and that value is stored.
        if (!int.TryParse(ipPortString, out int ipPort))
        {
            if (validate)
            {
                throw new ConfigurationException("Global Payments UK - 'Port No is not valid'");
            }
        }

        var logfile = string.Empty;
        if (node.SelectSingleNode(SETTING_LOGFILE) == null)
        {
            logfile = String.Empty;
        }
        else
        {
            logfile = node.SelectSingleNode(SETTING_LOGFILE).InnerText;
        }

        // For example, "8000" stores 8000 and "-1" parses and is stored, while "80a" fails a
        // validating load with the 'not valid' message.
        globalPayment.IpPort = ipPort;
        globalPayment.Logfile = logfile;

        return globalPayment;
    }

    /// <summary>
    /// Load an Ievo Fingerprint Reader and its associated configuration
    /// </summary>
    /// <exception cref="ConfigurationException"></exception>
    private static IevoFingerPrintReader LoadIevoFingerPrintReader(XmlNode node, Boolean validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var device = new DriverIevoFingerPrintReader();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_IEVOFINGERPRINTREADER)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        // Each required setting is checked right after it is read. The first failure in the order
        // IpAddress, then IpPort, is the one reported.
        var ipAddress = string.Empty;
        if (node.SelectSingleNode(SETTING_IPADDRESS) == null)
        {
            ipAddress = String.Empty;
        }
        else
        {
            ipAddress = node.SelectSingleNode(SETTING_IPADDRESS).InnerText;
        }

        if (validate)
        {
            if (!ipAddress.ContainsData())
            {
                throw new ConfigurationException("Ievo Fingerprint Reader - 'IpAddress' must be provided");
            }
        }


        string ipPortString;
        if (node.SelectSingleNode(SETTING_IPPORT) == null)
        {
            ipPortString = String.Empty;
        }
        else
        {
            ipPortString = node.SelectSingleNode(SETTING_IPPORT).InnerText;
        }

        if (validate)
        {
            if (!ipPortString.ContainsData())
            {
                throw new ConfigurationException("Ievo Fingerprint Reader - 'Port No is required'");
            }
        }

        // The -1 does not survive a failed parse, because TryParse sets the out value to 0. With
        // validation off, a bad port is stored as 0.
        var ipPortNumber = -1;
        if (!int.TryParse(ipPortString, out ipPortNumber))
        {
            if (validate)
            {
                throw new ConfigurationException("Ievo - 'Port No is not valid'");
            }
        }

        // ScannerNumber1 and ScannerNumber2 are optional and stored as text.
        var scannerNumber1 = string.Empty;
        if (node.SelectSingleNode(SETTING_SCANNERNUMBER1) == null)
        {
            scannerNumber1 = String.Empty;
        }
        else
        {
            scannerNumber1 = node.SelectSingleNode(SETTING_SCANNERNUMBER1).InnerText;
        }

        var scannerNumber2 = string.Empty;
        if (node.SelectSingleNode(SETTING_SCANNERNUMBER2) == null)
        {
            scannerNumber2 = String.Empty;
        }
        else
        {
            scannerNumber2 = node.SelectSingleNode(SETTING_SCANNERNUMBER2).InnerText;
        }

        var logfile = string.Empty;
        if (node.SelectSingleNode(SETTING_LOGFILE) == null)
        {
            logfile = String.Empty;
        }
        else
        {
            logfile = node.SelectSingleNode(SETTING_LOGFILE).InnerText;
        }

        device.IpPort = ipPortNumber;
        device.Logfile = logfile;
        device.IpAddress = ipAddress;
        device.ScannerNumber1 = scannerNumber1;
        device.ScannerNumber2 = scannerNumber2;
        
        return device;
    }

    /// <summary>
    /// Builds a payment device that uses separate transaction and status ports, read from TxnPort
    /// and StatusPort rather than IpPort. Both are required and must be integers when validating.
    /// </summary>
    private static OciusPayware LoadOciusPayware(XmlNode node, bool validate)
    {
        var elementName = node.Name;
        var driverName = node.Attributes[ATTRIBUTE_DRIVER].InnerText;

        var deviceDriver = new DriverOciusPayware();

        // validate the node is for the right device
        if (elementName != DEVICETYPE_PAYMENTDEVICE)
        {
            string exceptionMessage = DeviceManagerStrings.EXCEPTION_CONFIGURATION_NOMATCH.Format(elementName, driverName);
            throw new ConfigurationException(exceptionMessage);
        }

        // When validating, checks run in the order IpAddress, TxnPort present, TxnPort numeric,
        // StatusPort present, StatusPort numeric, each right after its value is read.
        var ipAddress = string.Empty;
        if (node.SelectSingleNode(SETTING_IPADDRESS) == null)
        {
            ipAddress = String.Empty;
        }
        else
        {
            ipAddress = node.SelectSingleNode(SETTING_IPADDRESS).InnerText;
        }

        if (validate)
        {
            if (!ipAddress.ContainsData())
            {
                throw new ConfigurationException("OciusPayware - 'IpAddress' must be provided");
            }
        }


        string ipPortString;
        if (node.SelectSingleNode(SETTING_TXN_IPPORT) == null)
        {
            ipPortString = String.Empty;
        }
        else
        {
            ipPortString = node.SelectSingleNode(SETTING_TXN_IPPORT).InnerText;
        }

        if (validate)
        {
            if (!ipPortString.ContainsData())
            {
                throw new ConfigurationException("OciusPayware - 'Txn Port is required'");
            }
        }

        // With validation off, an unparsable port is stored as 0.
        if (!int.TryParse(ipPortString, out var ipPortNumber))
        {
            if (validate)
            {
                throw new ConfigurationException("OciusPayware - 'Txn Port is not valid'");
            }
        }

        string statusIpPortString;
        if (node.SelectSingleNode(SETTING_STATUS_IPPORT) == null)
        {
            statusIpPortString = String.Empty;
        }
        else
        {
            statusIpPortString = node.SelectSingleNode(SETTING_STATUS_IPPORT).InnerText;
        }

        if (validate)
        {
            if (!statusIpPortString.ContainsData())
            {
                throw new ConfigurationException("OciusPayware - 'Status Port is required'");
            }
        }

        // For example, a StatusPort of "abc" fails a validating load with the 'Status Port is not
        // valid' message and is stored as 0 otherwise.
        if (!int.TryParse(statusIpPortString, out var statusIpPortNumber))
        {
            if (validate)
            {
                throw new ConfigurationException("OciusPayware - 'Status Port is not valid'");
            }
        }

        var logfile = string.Empty;
        if (node.SelectSingleNode(SETTING_LOGFILE) == null)
        {
            logfile = String.Empty;
        }
        else
        {
            logfile = node.SelectSingleNode(SETTING_LOGFILE).InnerText;
        }
        
        var timeout = string.Empty;
        if (node.SelectSingleNode(SETTING_TIMEOUT) == null)
        {
            timeout = String.Empty;
        }
        else
        {
            timeout = node.SelectSingleNode(SETTING_TIMEOUT).InnerText;
        }

        // Timeout is optional. A missing or non-integer value keeps the driver's default.
        if (int.TryParse(timeout, out var timeoutInSeconds))
        {
            deviceDriver.Timeout = timeoutInSeconds;
        }

        // Both ports are assigned unconditionally, so with validation off a missing port becomes
        // 0, unlike Timeout, which is assigned only when it parsed.
        deviceDriver.TxnPort = ipPortNumber;
        deviceDriver.StatusPort = statusIpPortNumber;
        deviceDriver.Logfile = logfile;
        deviceDriver.IpAddress = ipAddress;
        
        return deviceDriver;
    }

    /// <summary>
    /// Turns comma-separated decimal byte values into an ASCII string. For example, "65,66" gives
    /// "AB". Each item must fit a byte, so "300" throws an OverflowException.
    /// </summary>
    private static String StringFromAsciiList(String? asciiList)
    {
        // Only the exact empty string returns early. Any other text goes on to the split, so a
        // lone space reaches Convert.ToByte and throws a FormatException.
        if (asciiList == "")
        {
            return "";
        }

        // Convert.ToChar(",") gives the comma character. An empty item, as in "65,,66", makes
        // Convert.ToByte throw a FormatException.
        var chars = asciiList.Split(Convert.ToChar(","));
        var bytes = new Byte[chars.Length];
        // Each item becomes one byte, so the result has exactly one character per comma-separated
        // item.
        for (var i = 0; i < chars.Length; i++)
        {
            bytes[i] = Convert.ToByte(chars[i]);
        }
        // Encoding.ASCII decodes bytes above 127 as '?', so "200" gives "?" and not an error.
        return System.Text.Encoding.ASCII.GetString(bytes);
    }

    /// <summary>
    /// A missing setting and an empty element both give an empty string, so callers cannot tell
    /// them apart.
    /// </summary>
    private static string GetSetting(XmlNode node, string settingName)
    {
        // The lookup runs twice, once for the test and once for the read. Both calls return the
        // first child element with that name, so a repeated setting yields its first value.
        if (node.SelectSingleNode(settingName) == null)
        {
            return String.Empty;
        }

        return node.SelectSingleNode(settingName).InnerText;
    }
}
