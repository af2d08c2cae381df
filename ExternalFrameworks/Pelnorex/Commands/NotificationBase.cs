using System.Linq;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Base class for notification command messages received from Pelnorex devices.
    /// Notifications are unsolicited messages sent by devices to report events or status changes.
    /// </summary>
    public class NotificationBase : CommandBase
    {
        /// <summary>
        /// Indicates whether this command represents a notification.
        /// NotificationBase instances always return true.
        /// </summary>
        public override bool IsNotification
        {
            // Fixed true, so a notification is never taken for a response.
            get { return true; }
        }

        /// <summary>
        /// Indicates whether this command represents a response.
        /// NotificationBase instances always return false.
        /// </summary>
        public override bool IsResponse
        {
            // Fixed false; assigned values are ignored.
            get { return false; }
        }
    }
}
