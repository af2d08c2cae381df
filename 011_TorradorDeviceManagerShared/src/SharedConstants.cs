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
}
