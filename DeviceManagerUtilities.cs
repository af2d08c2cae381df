using Torrador.DeviceManager.Extensions;

namespace Torrador.DeviceManager;

public static class DeviceManagerUtilities
{
    /// <summary>
    /// The program's version as Major.Minor.Build.
    /// </summary>
    public static string GetVersionNumberForDisplay()
    {
        return typeof(DeviceManagerUtilities).Assembly.GetName().Version.AsString();
    }
}
