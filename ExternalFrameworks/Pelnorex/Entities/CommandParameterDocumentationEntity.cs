/*
 * Describes one command parameter from the resource: its name, its data type as text, a
 * description and the device types that support it.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;
using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities
{
    public class CommandParameterDocumentationEntity
    {
        public string DataType { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public List<ManagedDeviceType> SupportedDevices { get; set; }
    }
}
