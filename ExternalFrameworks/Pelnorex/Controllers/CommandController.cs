/*
 * Builds the catalogue of known commands and converts between JSON text and command objects. The
 * constructor reads a command description list from the embedded resources, picks a .NET class for
 * each description by its command type, appends four authentication descriptions that the resource
 * lacks, and wraps every description in a Command. Incoming JSON is matched to a catalogue entry
 * by its "Caption" value and, when it carries the UniqueDeviceId of a known device, also by that
 * device's type; the matched entry's class then drives deserialization. Both directions share one
 * enum converter, so enums travel as their names.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Converters;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    public class CommandController
    {
        /// <summary>
        /// Full catalogue, built once in the constructor; FindCommand searches it in insertion
        /// order, with the resource entries before the authentication ones.
        /// </summary>
        private List<Command> _allCommands;
        /// <summary>
        /// Consulted only by GetDeviceType, to map a UniqueDeviceId to a device type.
        /// </summary>
        private DeviceController _deviceController;

        /// <summary>
        /// Initializes a new command controller
        /// </summary>
        /// <param name="deviceController"></param>
        public CommandController(DeviceController deviceController)
        {
            _deviceController = deviceController;

            // ClassType is marked JsonIgnore, so every entry arrives here with it unset and must
            // be filled in below before CreateCommandFromJson can use it.
            List<CommandDocumentationEntity> commandDescriptions = InternalDeserialize<List<CommandDocumentationEntity>>(Resources.Commands);

            foreach (CommandDocumentationEntity commandDescription in commandDescriptions)
            {
                // Request and response style types get the generic request or response class
                // depending on IsRequest, and notifications get the notification class. A
                // description with any other command type keeps ClassType null.
                if (commandDescription.CommandType == CommandType.ClientRequest
                    || commandDescription.CommandType == CommandType.ClientResponse
                    || commandDescription.CommandType == CommandType.InAndOut
                    || commandDescription.CommandType == CommandType.ServerResponse)
                {
                    if (!commandDescription.IsRequest)
                    {
                        commandDescription.ClassType = typeof(GenericResponse);
                    }
                    else
                    {
                        commandDescription.ClassType = typeof(GenericRequest);
                    }
                }
                else if (commandDescription.CommandType == CommandType.ServerNotification)
                {
                    commandDescription.ClassType = typeof(GenericNotification);
                }
            }

            // add authentification commands as they are not part of the documentation
            CommandDocumentationEntity authenticationRequestA = new CommandDocumentationEntity()
            {
                Group = GroupEnum.Other,
                CommandType = CommandType.ClientRequest,
                IsRequest = true,
                Name = "AuthenticationRequestA",
                ClassType = typeof(AuthenticationRequestA)
            };
            // These names are the same strings CommunicationController compares against
            // typeof(AuthenticationResponseA).Name and its sibling, so received captions and class
            // names must stay identical.
            commandDescriptions.Add(authenticationRequestA);

            CommandDocumentationEntity authenticationRequestB = new CommandDocumentationEntity()
            {
                Group = GroupEnum.Other,
                CommandType = CommandType.ClientRequest,
                IsRequest = true,
                Name = "AuthenticationRequestB",
                ClassType = typeof(AuthenticationRequestB)
            };
            commandDescriptions.Add(authenticationRequestB);

            CommandDocumentationEntity authenticationResponseA = new CommandDocumentationEntity()
            {
                Group = GroupEnum.Other,
                CommandType = CommandType.ServerResponse,
                IsRequest = false,
                Name = "AuthenticationResponseA",
                ClassType = typeof(AuthenticationResponseA)
            };
            commandDescriptions.Add(authenticationResponseA);

            CommandDocumentationEntity authenticationResponseB = new CommandDocumentationEntity()
            {
                Group = GroupEnum.Other,
                CommandType = CommandType.ServerResponse,
                IsRequest = false,
                Name = "AuthenticationResponseB",
                ClassType = typeof(AuthenticationResponseB)
            };
            commandDescriptions.Add(authenticationResponseB);

            // Each Command gets a reference back to this controller.
            _allCommands = convertCommandEntitiesIntoCommands(commandDescriptions);

            // Both views start empty; the tree root has an empty name, which is what its ToString
            // shows.
            _deviceCommandsFlatList = new List<Command>();
            _deviceCommandsTreeList = new TreeListItemEntity("");
        }

        /// <summary>
        /// Flat and tree views of device commands; UpdateCommandList empties both and then raises
        /// CommandTreeChanged.
        /// </summary>
        private List<Command> _deviceCommandsFlatList;

        private TreeListItemEntity _deviceCommandsTreeList;

        /// <summary>
        /// Occurs, if the command tree changed
        /// </summary>
        public event EventHandler CommandTreeChanged;

        /// <summary>
        /// Gets a list of all commands normally used while communication with MicroMatic
        /// </summary>
        public List<Command> AllCommands
        {
            get { return _allCommands; }
        }

        /// <summary>
        /// Gets the list of generated command based on the device settings as list
        /// </summary>
        public IEnumerable<Command> DeviceCommandsFlatList
        {
            get { return _deviceCommandsFlatList; }
        }

        /// <summary>
        /// Gets the list of generated command based on the device settings as tree
        /// </summary>
        public TreeListItemEntity DeviceCommandsTreeList
        {
            get { return _deviceCommandsTreeList; }
        }

        /// <summary>
        /// Converts command documentation entities into commands
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        private List<Command> convertCommandEntitiesIntoCommands(List<CommandDocumentationEntity> entities)
        {
            List<Command> commands = new List<Command>();

            foreach (CommandDocumentationEntity entity in entities)
            {
                // One Command per description, in the same order, so a name appearing twice yields
                // two commands.
                Command command = new Command(entity, this);
                commands.Add(command);
            }

            return commands;
        }

        /// <summary>
        /// Creates a command from a json string
        /// </summary>
        /// <param name="rawData">A valid json string</param>
        /// <returns></returns>
        public CommandBase CreateCommandFromJson(string rawData, Type classType = null)
        {
            CommandBase command = null;

            // An unparsable string, or one without "Caption", yields an empty name here rather
            // than an exception.
            string commandName = GetCommandName(rawData);
            // GetDeviceType parses the text again without a catch, so malformed JSON surfaces here
            // as a Json.NET exception thrown to the caller.
            Command knownCommand = FindCommand(commandName, GetDeviceType(rawData));

            if (knownCommand != null)
            {
                // A caller-supplied classType overrides the catalogue class;
                // CommunicationController uses this to read DC_GetDevicesResponse as
                // GetDevicesResponse. An unknown caption skips this and returns null. Example:
                // {"Caption":"DC_GetAdapterVersionRequest"} has no UniqueDeviceId, so the device
                // type is null and the first case-insensitive name match supplies the class.
                command = (CommandBase)InternalDeserialize(rawData, classType != null ? classType : knownCommand.CommandDescription.ClassType);
            }

            return command;
        }

        /// <summary>
        /// Creates a json string from a command
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public string CreateJsonFromCommand(object command)
        {
            // Enums are written as names and null properties are left out; the line breaks from
            // indenting are stripped later by JsonInterfaceController before framing.
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new JsonEnumTypeConverter());
            settings.Formatting = Formatting.Indented;
            settings.NullValueHandling = NullValueHandling.Ignore;

            return JsonConvert.SerializeObject(command, settings);
        }

        /// <summary>
        /// Finds a command by its name
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public Command FindCommand(string commandName, ManagedDeviceType? deviceType)
        {
            // Names compare case-insensitively; null is returned when no entry qualifies.
            Command foundCommand = null;

            foreach (Command command in _allCommands)
            {
                if (command.Name.Equals(commandName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Without a device type the first name match is returned at once; with one, a
                    // match also needs that type listed in the entry's SupportedDevices.
                    if (deviceType == null)
                    {
                        foundCommand = command;
                        break;
                    }
                    else
                    {
                        foreach (ManagedDeviceType supportedDevice in command.CommandDescription.SupportedDevices)
                        {
                            if (supportedDevice == deviceType)
                            {
                                foundCommand = command;
                                break;
                            }
                        }
                    }
                }
            }

            return foundCommand;
        }

        /// <summary>
        /// Returns the command name of a json string
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        private string GetCommandName(string rawData)
        {
            var commandName = string.Empty;

            try
            {
                // A missing "Caption" key makes the indexer return null, so ToString throws, and
                // that exception is swallowed together with parse errors.
                commandName = JObject.Parse(rawData)["Caption"].ToString();
            }
            catch
            {
            }

            return commandName;
        }

        /// <summary>
        /// Returns a device type based of the device id
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        private ManagedDeviceType? GetDeviceType(string rawData)
        {
            ManagedDeviceType? result = null;

            var managedDevice = JObject.Parse(rawData);
            var containsDeviceId = false;

            // The key search is case-insensitive, matching the GetValue overload below, so
            // "uniquedeviceid" is found as well.
            foreach (KeyValuePair<string, JToken> data in managedDevice)
            {
                if (data.Key.Equals("UniqueDeviceId", StringComparison.InvariantCultureIgnoreCase))
                {
                    containsDeviceId = true;
                    break;
                }
            }

            if (containsDeviceId)
            {
                var deviceId = managedDevice.GetValue("UniqueDeviceId", StringComparison.InvariantCultureIgnoreCase).ToString();
                // An id absent from the device list leaves the result null, which FindCommand
                // treats as a name-only lookup.
                DeviceEntity device = Utils.GetDeviceById(_deviceController.Devices, deviceId);

                if (device != null)
                {
                    result = device.DeviceType;
                }
            }

            return result;
        }

        /// <summary>
        /// Deserializes Json strings
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private T InternalDeserialize<T>(string json)
        {
            // Generic wrapper over the Type-based overload, used for the resource list.
            return (T)InternalDeserialize(json, typeof(T));
        }

        /// <summary>
        /// Deserializes Json strings
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private object InternalDeserialize(string json, Type type)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // The same converter used for writing, so enum names read back case-insensitively;
            // formatting and null settings only matter when writing.
            settings.Converters.Add(new JsonEnumTypeConverter());

            return JsonConvert.DeserializeObject(json, type, settings);
        }

        /// <summary>
        /// Sends an update notification to all "command interessed" 
        /// instances
        /// </summary>
        private void UpdateCommandList()
        {
            // Both views are cleared before notifying, so handlers see them empty.
            _deviceCommandsTreeList.Items.Clear();
            _deviceCommandsFlatList.Clear();

            if (CommandTreeChanged != null)
                CommandTreeChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Groups a command name, an optional device type and its variations into one record.
    /// </summary>
    internal class CommandStoreItem
    {
        public string CommandName { get; set; }
        public ManagedDeviceType? DeviceType { get; set; }
        public List<CommandVariationEntity> Variations { get; set; }
    }
}
