using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Base class for command responses in the Pelnorex framework.
    /// Provides common properties and functionality for response messages.
    /// </summary>
    public class CommandResponse : CommandBase
    {
        /// <summary>
        /// Gets a value indicating whether this command represents a notification message.
        /// Always <c>false</c> for response commands.
        /// </summary>
        public override bool IsNotification
        {
            // Getter only: a deserializer or caller cannot make a response a notification.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this command represents a response message.
        /// Always <c>true</c> for response commands.
        /// </summary>
        public override bool IsResponse
        {
            // Fixed true; any value supplied for IsResponse is ignored.
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the request status information indicating success or failure of the request.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ResultInformationEntity RequestStatus { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of response parameters containing the actual result data.
        /// </summary>
        public new Dictionary<string, object> Parameters { get; set; }

        /// <summary>
        /// Gets the value of a specific parameter from the response with type casting.
        /// </summary>
        /// <typeparam name="T">The expected type of the parameter value</typeparam>
        /// <param name="key">The parameter key to retrieve</param>
        /// <param name="defaultValue">The value to return if the parameter is not found</param>
        /// <returns>The parameter value cast to type T, or the default value if not found</returns>
        public T GetParameterValue<T>(string key, T defaultValue)
        {
            // Throws if Parameters is null, since this property has no initializer, unlike the
            // base field it hides.
            if (Parameters.ContainsKey(key))
            {
                // A direct cast, so a stored value of another type throws InvalidCastException; a
                // JSON number parsed as long will not cast to int.
                return (T)Parameters[key];
            }

            // Returned only when the key is absent; a present key with a null value is cast
            // instead.
            return defaultValue;
        }
    }
}
