/*
 * Describes one managed device; ToString gives the device type followed by RemoteLocation and Port
 * in parentheses, separated by a dash.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities
{
    public class DeviceEntity
    {
        /// <summary>
        /// DeviceController.GetDevice matches this with ordinal, case-sensitive equality.
        /// </summary>
        public string DeviceId { get; set; }

        public ManagedDeviceType DeviceType { get; set; }

        public int Port { get; set; }

        public string RemoteLocation { get; set; }

        /// <summary>
        /// Gets or sets the last received device state
        /// </summary>
        public string State { get; set; }


        public override string ToString()
        {
            return string.Format("{0}, ({1} - {2})", DeviceType.ToString(), RemoteLocation, Port);
        }
    }
}
