using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Response to the GetDevices command containing information about all connected devices.
    /// </summary>
    public class GetDevicesResponse : CommandResponse
    {
        /// <summary>
        /// Gets or sets the dictionary of connected devices, keyed by device name.
        /// </summary>
        public new Dictionary<string, DeviceEntity> Parameters { get; set; }
    }
}
