using System.Linq;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Generic notification command used for sending notifications from Pelnorex devices.
    /// Contains the unique device identifier to identify the source device.
    /// </summary>
    public sealed class GenericNotification : NotificationBase
    {
        /// <summary>
        /// Gets or sets the unique identifier of the device that sent this notification.
        /// </summary>
        public string UniqueDeviceId { get; set; }
    }
}
