using System;
using System.Linq;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    /// <summary>
    /// Defines the types of actions that can be logged and tracked
    /// during communication with Pelnorex devices.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Action type for outgoing command requests sent to devices
        /// </summary>
        SendRequest,

        /// <summary>
        /// Action type for outgoing command responses sent to devices
        /// </summary>
        SendResponse,

        /// <summary>
        /// Action type for incoming command requests received from devices
        /// </summary>
        ReceiveRequest,

        /// <summary>
        /// Action type for incoming command responses received from devices
        /// </summary>
        ReceiveResponse,

        /// <summary>
        /// Action type for incoming notifications received from devices
        /// </summary>
        ReceiveNotification,

        /// <summary>
        /// Action type for general messages and informational content
        /// </summary>
        Message
    }
}
