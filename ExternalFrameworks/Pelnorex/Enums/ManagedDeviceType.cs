namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums
{
    /// <summary>
    /// Defines the types of Pelnorex devices that can be managed by the framework.
    /// </summary>
    public enum ManagedDeviceType
    {
        /// <summary>
        /// Numeric values follow declaration order; inserting a member shifts all later values.
        /// </summary>
        GATAccess,
        GATCash,
        GATCentral,
        GATInfo,
        GATReturn,
        GATTime,
        GATVendo,
        GATecoTime,
        GATWriter5200,
        GATWriter5250,
        GATWriter5300,
        GATWriter5310,
        GATWriter6000F,
        GATWriter6000ISO,
        GATWriter5350,
        GATNetWriter,
        GATMobile,
        GATVending6150
    }
}
