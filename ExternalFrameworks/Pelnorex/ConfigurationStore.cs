using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex
{
    /// <summary>
    /// This class is used to store and retrieve the client configuration
    /// </summary>
    public class ConfigurationStore
    {
        private const string Node_Devices = "Devices";

        /// <summary>
        /// Loads the managed device entities from the configuration file.
        /// </summary>
        /// <param name="configFile">The config file</param>
        /// <returns>A list of <see cref="DeviceEntity"/></returns>
        public static List<DeviceEntity> GetDevices(string configFile)
        {
            try
            {
                // ReadAllText throws if the file is missing; every failure here is rewrapped
                // below, so callers only ever see one exception type carrying the file name.
                var xml = File.ReadAllText(configFile);
                var list = new List<DeviceEntity>();
                // An empty or null file counts as "no devices saved" rather than an error.
                if (string.IsNullOrEmpty(xml))
                {
                    return list;
                }

                var document = new XmlDocument();
                document.LoadXml(xml);

                // Only the first Devices element is read, and each of its child elements is taken
                // as one device. A file without a Devices element throws here and is reported as a
                // read error.
                foreach (var deviceNode in document.GetElementsByTagName(Node_Devices)[0].ChildNodes)
                {
                    var device = readDevice((XmlNode)deviceNode);
                    list.Add(device);
                }
                return list;

            }
            catch (Exception e)
            {
                // The inner exception is not kept, only its message, so the original stack trace
                // is lost.
                throw new Exception(string.Format("Error reading GAT configuration from file {0}. Error:{1}", configFile, e.Message));
            }
        }

        /// <summary>
        /// Updates the configuration store with the specified devices
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="configFile">The config file</param>
        public static void UpdateStore(IEnumerable<DeviceEntity> devices, string configFile)
        {
            // The XML is built by string concatenation with no escaping. Values containing markup
            // characters would produce a file that GetDevices cannot read back.
            string xml = string.Format("<{0}>", Node_Devices);
            foreach (var device in devices)
            {
                // The element name is the enum member name, which is what readDevice checks with
                // Enum.IsDefined when the file is loaded again.
                var typename = Enum.GetName(typeof(ManagedDeviceType), device.DeviceType);
                xml += string.Format("<{0}>", typename);
                xml += string.Format("<Id>{0}</Id>", device.DeviceId);
                xml += string.Format("<IpAddress>{0}</IpAddress>", device.RemoteLocation);
                xml += string.Format("<Port>{0}</Port>", device.Port);
                xml += string.Format("</{0}>", typename);
            }

            xml += string.Format("</{0}>", Node_Devices);
            File.WriteAllText(configFile, xml);
        }

        private static DeviceEntity readDevice(XmlNode node)
        {
            var deviceName = node.LocalName;
            // Each device element must have Id, IpAddress and Port children; a missing one makes
            // SelectSingleNode return null and this throws.
            var id = node.SelectSingleNode("Id").InnerText;
            var ipAddress = node.SelectSingleNode("IpAddress").InnerText;
            var port = node.SelectSingleNode("Port").InnerText;
            int iPort = 0;
            // An empty Port is allowed and leaves the port at 0; only non-empty, non-numeric text
            // is rejected.
            if (!string.IsNullOrEmpty(port) && !int.TryParse(port, out iPort))
            { 
                throw new Exception(string.Format("GAT Device Error: Invalid Port '{0}'. Must be numeric", port));
            }

            ManagedDeviceType type;
            // IsDefined is case-sensitive, so the ignoreCase flag on Parse never changes the
            // outcome. Element names must match the enum member exactly.
            if (Enum.IsDefined(typeof(ManagedDeviceType), deviceName))
            {
                type = (ManagedDeviceType)Enum.Parse(typeof(ManagedDeviceType), deviceName, true);
            }
            else
                throw new Exception(string.Format("GAT Device Error: '{0}' is not a valid GAT Device.", deviceName));
            DeviceEntity device = new DeviceEntity { DeviceId = id, RemoteLocation = ipAddress, State = "", DeviceType = type, Port = iPort };
            return device;
        }
    }
}
