/*
 * XML-serialized message: subject and device id become attributes of a "message" element, while
 * parameters, id and retry flag become child elements. Serialize strips the XML declaration so the
 * text starts at the element; Deserialize reads such text back. Copy round-trips through both,
 * giving a deep copy that keeps the same MsgId. Parameters are found by exact name, first match
 * wins.
 */
using System.Xml.Serialization;

namespace Torrador.DeviceManager.Comms.Models;

[Serializable]
[XmlRoot("message")]
public class Message
{
    /// <summary>
    /// The device id from the lane database
    /// </summary>
    private int m_DeviceId = -1;
    private bool m_IsRetry = false;
    private string m_Subject = "";
    private MessageParameterCollection m_MessageParameters = [];

    /// <summary>
    /// The guid of the message which is used if a MessageParameter contains a reference to the message id.
    /// </summary>
    private Guid m_MsgId = Guid.NewGuid();

    /// <summary>
    /// XmlSerializer needs this parameterless constructor; each construction also draws a new
    /// MsgId, which deserialization then replaces with the stored one.
    /// </summary>
    public Message()
    {
        m_DeviceId = -1;
        m_Subject = string.Empty;
        m_IsRetry = false;
    }

    public Message(int deviceId, string subject)
    {
        m_DeviceId = deviceId;
        m_Subject = subject;
        m_IsRetry = false;
    }

    #region " Properties "

    [XmlAttribute("deviceid")]
    public int DeviceId
    {
        get { return m_DeviceId; }

        set { m_DeviceId = value; }
    }

    [XmlAttribute("subject")]
    public string Subject
    {
        get { return m_Subject; }

        set { m_Subject = value; }
    }

    [XmlElement("parameters")]
    public MessageParameterCollection MessageParameters
    {
        get { return m_MessageParameters; }

        set { m_MessageParameters = value; }
    }

    [XmlElement("msgid")]
    public Guid MsgId
    {
        get { return m_MsgId; }

        set { m_MsgId = value; }
    }

    [XmlElement("isretry")]
    public bool IsRetry
    {
        get { return m_IsRetry; }

        set { m_IsRetry = value; }
    }
    #endregion

    #region " Static Methods "

    public static string Serialize(Message message)
    {
        XmlSerializer ser = new(typeof(Message));

        var output = new StringWriter();

        ser.Serialize(output, message);

        string xml = output.ToString();

        // The declaration starts at index 0 of the serializer's output, so IndexOf("?>") + 2 used
        // as a length ends just after it: with "?>" at 37 the length 39 covers the whole
        // declaration.
        string xmlDeclaration = xml.Substring(xml.IndexOf("<?"), xml.IndexOf("?>") + 2);

        xml = xml.Replace(xmlDeclaration, "");

        return xml;
    }

    public static Message Deserialize(string message)
    {
        XmlSerializer ser = new(typeof(Message));

        StringReader reader = new(message);

        return (Message)ser.Deserialize(reader)!;
    }

    public override string ToString()
    {
        string s = "";

        s = s + Subject;

        // Values longer than 100 characters are cut to their first 100, and every pair ends with
        // ", ", giving for example "CONNECT { PROGRAMNAME=Pos, }"; with no parameters the result
        // is "CONNECT {}".
        if (MessageParameters.Count > 0)
        {
            s = s + " { ";
            foreach (MessageParameter param in MessageParameters)
            {
                s = s + param.Name + "=";

                if (param.Value.Length > 100)
                {
                    s = s + param.Value.Substring(0, 100);
                }
                else
                {
                    s = s + param.Value;
                }

                s = s + ", ";
            }

            s = s + "}";
        }
        else
        {
            s = s + " {}";
        }

        return s;
    }

    public static Message Copy(Message msg)
    {
        // Every property is public read/write and serialized, so the copy carries all of them,
        // including MsgId and IsRetry.
        return Message.Deserialize(Message.Serialize(msg));
    }
    #endregion

    #region " Methods "

    public MessageParameter AddParameter(string name, string value)
    {
        MessageParameter param = new(name, value);

        this.MessageParameters.Add(param);
        return param;
    }

    /// <summary>
    /// Returns the parameters value if the parameter exists, otherwise returns null
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public string? GetParameterValueOrNull(string name)
    {
        // Name matching is case-sensitive ordinal; a missing name or a null collection both give
        // null.
        return MessageParameters?.FirstOrDefault(m => m.Name == name)?.Value;
    }

    #endregion
}
