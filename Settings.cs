using System.Configuration;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager;

/// <summary>
/// User-facing options from app.config.
/// </summary>
public static class Settings
{
    /// <summary>
    /// The key name must match app.config exactly. The value is read again on every access.
    /// </summary>
    public static bool AutoUpdateWarnUserOnStartup => ConfigurationManager.AppSettings["AutoUpdateWarnUserOnStartup"].IsTrue();
}
