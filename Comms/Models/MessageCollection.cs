/*
 * Collection of messages with a static reader parsing XML text into it; with no XmlRoot set, the
 * serializer expects its default root name for this type.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Torrador.DeviceManager.Comms.Models;

/// <summary>
/// A collection of messages
/// </summary>

[Serializable]
public class MessageCollection: Collection<Message>
{
    public static MessageCollection Deserialize(string message)
    {
        XmlSerializer ser = new(typeof(MessageCollection));
        StringReader reader = new StringReader(message);

        return (MessageCollection)ser.Deserialize(reader)!;
    }
}
