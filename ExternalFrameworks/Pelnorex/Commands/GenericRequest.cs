namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Generic request command used for sending requests to Pelnorex devices.
    /// Contains the unique device identifier to target specific devices.
    /// </summary>
    public sealed class GenericRequest : CommandBase
    {
        /// <summary>
        /// Gets or sets the unique identifier of the target device for this request.
        /// </summary>
        public string UniqueDeviceId { get; set; }
    }
}
