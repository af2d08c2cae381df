/*
 * Holds one immutable entry in a message history: a name, an untyped content object and an
 * ActionType. ToString turns it into a one-line label in which ">>" marks something sent and "<<"
 * marks something received.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities
{
    public class ActionHistoryItemEntity
    {
        public ActionType ActionType { get; private set; }
        public object Content { get; private set; }
        public string Name { get; private set; }
        public ActionHistoryItemEntity(string name, object content, ActionType actionType)
        {
            Name = name;
            Content = content;
            ActionType = actionType;

        }

        /// <summary>
        /// Builds the label from Name and ActionType only; Content never appears in it. For
        /// example, a ReceiveNotification named Status gives "Notification &lt;&lt; Status", and
        /// any ActionType not listed falls back to the bare Name.
        /// </summary>
        public override string ToString()
        {
            string desc = string.Empty;
            switch (ActionType)
            {
                case ActionType.SendRequest:
                    desc = "Request >> " + Name;
                    break;
                case ActionType.SendResponse:
                    desc = "Response >> " + Name;
                    break;
                case ActionType.ReceiveRequest:
                    desc = "Request << " + Name;
                    break;
                case ActionType.ReceiveResponse:
                    desc = "Response << " + Name;
                    break;
                case ActionType.ReceiveNotification:
                    desc = "Notification << " + Name;
                    break;
                case ActionType.Message:
                    desc = "Msg: " + Name;
                    break;
                default:
                    desc = Name;
                    break;
            }
            return desc;
        }
    }
}
