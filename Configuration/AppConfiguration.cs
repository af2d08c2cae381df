/*
 * Reads the application's settings from the app config file. The two service URLs are resolved
 * once by Initialize and cached in static fields, and a matching environment variable can take the
 * place of each config entry. The tooltip, message-size and till-drawer settings are read again on
 * every property access. Until Initialize has run, both URL properties return null.
 */
using System;
using System.Configuration;
using Torrador.DeviceManager.Drivers.Constants;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Configuration;

public static class AppConfiguration
{
    #region Consts

    private const string EnvironmentVariable_DevicesApiUrl = "TORRADOR_DEVICESAPI_URL";
    private const string EnvironmentVariable_AutoUpdateUrl = "TORRADOR_AUTOUPDATE_URL";

    #endregion

    #region Fields

    private static string _devicesApiUrl;
    private static string _autoUpdateUrl;

    #endregion

    #region Properties

    public static bool ShowTooltipStartup => ConfigurationManager.AppSettings[ConfigurationConstants.ShowTooltipStartup].IsTrue();

    public static bool ShowTooltipConnected => ConfigurationManager.AppSettings[ConfigurationConstants.ShowTooltipConnected].IsTrue();

    public static bool ShowTooltipDisconnected => ConfigurationManager.AppSettings[ConfigurationConstants.ShowTooltipDisconnected].IsTrue();

    public static int MaxMessageSize => ConfigurationManager.AppSettings[ConfigurationConstants.MaxMessageSize].ToIntOrZero();

    public static bool DisableTestingTillDrawer => ConfigurationManager.AppSettings[ConfigurationConstants.DisableTestingTillDrawer].IsTrue();

    public static string TorradorDevicesApiUrl => _devicesApiUrl;

    public static string TorradorAutoUpdateUrl => _autoUpdateUrl;

    #endregion

    #region Methods

    /// <summary>
    /// Call this before reading TorradorDevicesApiUrl or TorradorAutoUpdateUrl. Calling it again
    /// re-reads both sources and overwrites the cached values.
    /// </summary>
    public static void Initialize()
    {
        _devicesApiUrl = GetConfigWithOverride(ConfigurationConstants.TorradorDevicesApiUrl, EnvironmentVariable_DevicesApiUrl);
        _autoUpdateUrl = GetConfigWithOverride(ConfigurationConstants.TorradorAutoUpdateUrl, EnvironmentVariable_AutoUpdateUrl);
    }

    private static string GetConfigWithOverride(string configName, string environmentVariableName)
    {
        // If ContainsData reports that the variable holds data, its value replaces the config
        // entry. For example, a set TORRADOR_AUTOUPDATE_URL makes the AutoUpdate app setting
        // irrelevant. Otherwise the AppSettings value is returned, which is null when the key is
        // absent.
        var overrideValue = Environment.GetEnvironmentVariable(environmentVariableName);

        if (overrideValue.ContainsData())
            return overrideValue;

        return ConfigurationManager.AppSettings[configName];
    }

    #endregion
}
