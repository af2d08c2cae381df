using System;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    /// <summary>
    /// Provides centralized logging capabilities for tracking actions and communication
    /// within the Pelnorex device management framework.
    /// </summary>
    public static class LoggingController
    {
        /// <summary>
        /// Logs an action performed within the framework.
        /// </summary>
        /// <param name="name">The name or identifier of the action</param>
        /// <param name="content">The content or data associated with the action</param>
        /// <param name="actionType">The type of action being logged</param>
        public static void LogAction(string name, object content, ActionType actionType)
        {
            // Sender is always null because the class is static; handlers must not rely on the
            // sender. With no subscribers the action is dropped silently.
            if (ActionOccured != null)
            {
                // The event is read twice, so a handler removed between the check and the call on
                // another thread could make this throw.
                ActionOccured(null, new ActionOccuredArgs(name, content, actionType));
            }
        }

        /// <summary>
        /// Occurs when an action needs to be logged.
        /// </summary>
        public static event EventHandler<ActionOccuredArgs> ActionOccured;
    }
}
