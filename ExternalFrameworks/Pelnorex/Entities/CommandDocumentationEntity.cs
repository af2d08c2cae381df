/*
 * One entry of the command description resource as deserialized by CommandController; ClassType is
 * skipped by JSON and set in code, and ToString returns Name for display.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities
{
    public class CommandDocumentationEntity
    {
        [JsonIgnore]
        public Type ClassType { get; set; }

        public CommandType CommandType { get; set; }

        public string Description { get; set; }

        public object Example { get; set; }

        public GroupEnum Group { get; set; }

        public bool IsRequest { get; set; }

        public string Name { get; set; }

        public List<CommandParameterDocumentationEntity> Parameters { get; set; }

        public string RequestCommand { get; set; }

        public string ResponseCommand { get; set; }

        /// <summary>
        /// When FindCommand is given a device type, the entry only matches if that type appears in
        /// this list.
        /// </summary>
        public List<ManagedDeviceType> SupportedDevices { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
