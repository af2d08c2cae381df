using System;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    /// <summary>
    /// Provides further informations in regards of a entered action
    /// </summary>    
    public class ActionOccuredArgs : EventArgs
    {
        /// <summary>
        /// Gets the occured action typ
        /// </summary>
        public ActionType ActionType { get; private set; }

        /// <summary>
        /// Gets the content which is attached to this event
        /// </summary>
        public object Content { get; private set; }

        /// <summary>
        /// Gets the name of this action
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Initializes a new action entered argument instance
        /// </summary>
        /// <param name="name"></param>
        /// <param name="content"></param>
        /// <param name="actionType"></param>
        public ActionOccuredArgs(string name, object content, ActionType actionType)
        {
            // Arguments are stored as given, with no null checks. The setters are private, so the
            // values stay fixed once the instance has been built and handed to a handler.
            Name = name;
            Content = content;
            ActionType = actionType;
        }
    }
}
