using System;
using System.IO;
using System.Xml.Serialization;

namespace Torrador.DeviceManager.Comms.VcCom;

/// <summary>
/// A slice of a message that needs to be reassembled.
/// This method is used in order to prevent losing large chunks of data,
/// as VcCom limits the size of sent messages.
/// </summary>
[XmlRoot("slice")]
[Serializable]
public class MessageSlice
{
    /// <summary>
    /// Marks a sent string as a slice. The receiver checks for it with StartsWith and strips
    /// exactly this many characters before deserializing.
    /// </summary>
    public const string SlicePrefix = "PFIX+#@?=P";
    public const string SliceEnd = "SLICE_END";

    private string _message;

    private Guid _messageId;

    /// <summary>
    /// Element Constructor
    /// </summary>
    public MessageSlice()
    { }

    public MessageSlice(Guid id,
                        string message)
    {
        _message = message;
        _messageId = id;
    }

    public bool IsEndOfMessage
    {
        get
        {
            // A slice whose content is exactly SliceEnd carries no data. It only tells the
            // receiver that every slice with this Id has been sent.
            if (_message.Equals(SliceEnd))
            { return true; }

            return false;
        }
    }

    /// <summary>
    /// Message Slice
    /// </summary>
    [XmlAttribute("msg")]
    public string Message
    {
        get { return _message; }
        set { _message = value; }
    }

    /// <summary>
    /// Message ID so we can assemble complex messages
    /// </summary>
    [XmlAttribute("id")]
    public Guid Id
    {
        get { return _messageId; }
        set { _messageId = value; }
    }

    /// <summary>
    /// Produces the slice XML without a declaration. The sender prepends SlicePrefix, and
    /// Deserialize accepts the result.
    /// </summary>
    public static string Serialize(MessageSlice slice)
    {
        var serializer = new XmlSerializer(typeof(MessageSlice));
        var stringWriter = new StringWriter();
        serializer.Serialize(stringWriter, slice);
        var output = stringWriter.ToString();
        // XmlSerializer output begins with the declaration, so the start is 0 and IndexOf("?>") +
        // 2 ends just past "?>".
        var toReplace = output.Substring(output.IndexOf("<?"), output.IndexOf("?>") + 2); //This is needed to remove the xml encoding header
        output = output.Replace(toReplace, "");
        return output;
    }

    public static MessageSlice Deserialize(string slice)
    {
        var serializer = new XmlSerializer(typeof(MessageSlice));
        var stringReader = new StringReader(slice);
        return (MessageSlice)serializer.Deserialize(stringReader);
    }
}
