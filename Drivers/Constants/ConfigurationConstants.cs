/*
 * Shared string constants for a config file name, section identifiers, the three registry key
 * names and individual setting names, so every reader uses the same spelling.
 */
namespace Torrador.DeviceManager.Drivers.Constants
{
  public static class ConfigurationConstants
  {
    /// <summary>
    /// These fields are static but neither readonly nor const, so an assignment anywhere changes
    /// the value every later reader sees.
    /// </summary>
    public static string FILENAME_CONFIG = "Torrador.DeviceManager.exe.config";
    public static string VcCom = "VCCOM";
    public static string Identifer = "DEVICEMANAGER";
    public static string MessagingService = "MESSAGING";
    public static string SIGNALR = "SIGNALR";
    /// <summary>
    /// The nested registry key names, in order (Software\Torrador\DeviceManager).
    /// </summary>
    public static string REG_DEVICES_SOFTWARE = "Software";
    public static string REG_DEVICES_TORRADOR = "Torrador";
    public static string REG_DEVICES_DEVICEMANAGER = "DeviceManager";

    public static string WebSockets = "WS";
    public static string WebSocketsPort = "Port";
    public static string ShowTooltipStartup = "ShowTooltipStartup";
    public static string ShowTooltipConnected = "ShowTooltipConnected";
    public static string ShowTooltipDisconnected = "ShowTooltipDisconnected";
    public static string MaxMessageSize = "MaxMessageSize";
    public static string DisableTestingTillDrawer = "DisableTestingTillDrawer";
    public static string TorradorDevicesApiUrl = "DevicesApiUrl";
    public static string TorradorAutoUpdateUrl = "AutoUpdateUrl";
    public static string LeegndDeviceManagerHubUserName = "dm";
  }
}
