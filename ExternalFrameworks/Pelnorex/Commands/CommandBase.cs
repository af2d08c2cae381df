using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Base class for all commands in the Pelnorex framework.
    /// Provides common properties and functionality for command communication.
    /// </summary>
    public abstract class CommandBase
    {
        /// <summary>
        /// Gets or sets the human-readable caption that describes this command operation.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for this command instance.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this command represents a notification message.
        /// </summary>
        public virtual bool IsNotification { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this command represents a response message.
        /// </summary>
        public virtual bool IsResponse { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the client is currently logged in to the device.
        /// Null indicates login status is unknown or not applicable.
        /// </summary>
        public bool? LoggedIn { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the original request for which this command is a response or acknowledgment.
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// Dictionary of parameters associated with this command that are passed to the device.
        /// </summary>
        public Dictionary<string, object> Parameters = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBase"/> class.
        /// Automatically assigns a unique identifier to the command.
        /// </summary>
        public CommandBase()
        {
            // Each instance gets a fresh Id, so a deserialized copy gets a new one before JSON
            // values overwrite it.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Serializes this command instance to a JSON string representation.
        /// </summary>
        /// <returns>JSON string representation of this command</returns>
        public virtual string Serialize()
        {
            // Serializes the runtime type, so subclass properties are included; indented output is
            // larger but readable in logs.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
