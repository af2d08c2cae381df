namespace Torrador.DeviceManager.Shared
{
    /// <summary>
    /// The numeric values are fixed and should keep their numbers if members are added.
    /// </summary>
    public enum EnumBarcodeProcessType
    {
        SendBarcodeToPos = 1,
        ApplyAccessControlCheck = 2,
    }

    public enum EnumDeviceType
    {
        Course = 1,
        DeviceManager = 2
	}

    public static class SharedConstants
    {
        /// <summary>
        /// Age in minutes after which the access token is refreshed.
        /// </summary>
        public static double GetRefreshTokenMins()
        {
            return 60;
        }

        /// <summary>
        /// Minutes between two checks of the token's age.
        /// </summary>
        public static double GetRefreshTokenIntervalMins()
        {
            return 5;
        }
    }
}
