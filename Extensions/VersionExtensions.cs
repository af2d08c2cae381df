using System;

namespace Torrador.DeviceManager.Extensions
{
    public static class VersionExtensions
    {
        public static string AsString(this Version version)
            => $"{version.Major}.{version.Minor}.{version.Build}";
    }
}
