namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    /// <summary>
    /// States go from Disconnected to Connected to LoggedIn; the numeric values follow declaration
    /// order.
    /// </summary>
    public enum ClientState
    {
        /// <summary>
        /// Not connected to a device
        /// </summary>
        Disconnected,

        /// <summary>
        /// Connected to a device but not logged in
        /// </summary>
        Connected,

        /// <summary>
        /// Connected and logged in to a device
        /// </summary>
        LoggedIn,
    }
}
