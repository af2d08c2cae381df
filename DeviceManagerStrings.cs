namespace Torrador.DeviceManager;

/// <summary>
/// Texts of the Device Manager's start-up, tray and configuration messages.
/// </summary>
public static class DeviceManagerStrings
{
    /// <summary>
    /// This title is shared with Startup_Device_RefreshError_Title, so the quit prompt and the
    /// refresh error appear under the same caption.
    /// </summary>
    public const string DeviceRegistration_Quit_Title = "Device registration";
    /// <summary>
    /// The text is a yes/no question, so the dialog that shows it needs Yes and No answers rather
    /// than a single OK.
    /// </summary>
    public const string DeviceRegistration_Quit_WarnUser = "The device is not registered. Device Manager will close. Do you want to quit?";
    public const string EXCEPTION_CONFIGURATION_CARD_NODRIVER = "The card printer needs the name of its Windows printer driver (WinDriver).";
    public const string EXCEPTION_CONFIGURATION_CARD_NOTEMPLATE = "The card printer needs a card template file (TemplateFile).";
    /// <summary>
    /// {0} takes the driver name. A reworded text must keep the placeholder, or the formatted
    /// message loses the value.
    /// </summary>
    public const string EXCEPTION_CONFIGURATION_IDNOTVALUD = "The device with driver {0} has an Id that is not a number.";
    public const string EXCEPTION_CONFIGURATION_KEYBOARDWEDGE_TERMINATING = "The keyboard wedge needs a terminating character.";
    public const string EXCEPTION_CONFIGURATION_NOID = "The device with driver {0} has no Id.";
    /// <summary>
    /// The order matters: {0} is the device element and {1} is its driver. Swapping them in the
    /// text swaps them in the message.
    /// </summary>
    public const string EXCEPTION_CONFIGURATION_NOMATCH = "The device element {0} does not match its driver {1}.";
    public const string EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS = "The maximum time between keys is missing.";
    public const string EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS1 = "The maximum time between keys must be a number.";
    public const string EXCEPTION_CONFIGURATION_NOPARENT = "The device {0} needs the Id of its parent device (ParentId).";
    public const string EXCEPTION_CONFIGURATION_RECEIPTIMAGE_NODRIVER = "The receipt image printer needs the name of its printer (WindowsDriver).";
    public const string EXCEPTION_CONFIGURATION_RECEIPT_NODRIVER = "The receipt printer needs the name of its printer (WindowsDriver).";
    /// <summary>
    /// The quotes around {0} keep an empty or blank gate number visible in the message.
    /// </summary>
    public const string NotifyIcon_AccessControl_Error_GateNoInvalid = "The gate number '{0}' is not valid.";
    public const string NotifyIcon_AccessControl_Title_Error = "Access control";
    public const string Periodic_TokenRefresh_Failed_Auth = "The device's token could not be refreshed (status {0}). Register the device again.";
    public const string Periodic_TokenRefresh_Failed_General = "The device's token could not be refreshed: {0}";
    public const string STARTUP_PROGRESS_DEVICEMANAGER = "Starting Device Manager...";
    public const string Startup_Device_ActiveCheckFailure = "The device could not be confirmed as active. Register the device again.";
    public const string Startup_Device_RefreshError = "The device's token could not be refreshed: {0}";
    public const string Startup_Device_RefreshError_Title = "Device registration";
    /// <summary>
    /// {0} is the status and {1} the error text. Keep both placeholders, in this order.
    /// </summary>
    public const string Startup_Device_RefreshError_WithStatusCode = "The device's token could not be refreshed (status {0}): {1}";
    public const string Startup_Progress_InitializingConnection = "Initialising connection...";
    public const string Startup_Progress_SettingUpListener = "Setting up listener...";
}
