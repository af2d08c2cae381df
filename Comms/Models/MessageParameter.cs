/*
 * Name/value pair of strings serialized as two XML attributes, both defaulting to an empty string;
 * the parameterless constructor lets XmlSerializer create instances during deserialization.
 */
using System.Xml.Serialization;

namespace Torrador.DeviceManager.Comms.Models;

[Serializable]
public class MessageParameter
{
    public MessageParameter() { }
    public MessageParameter(string name, string value)
    {
        m_Name = name;
        m_Value = value;
    }

    #region " Fields "

    private string m_Name = "";
    private string m_Value = "";

    #endregion


    [XmlAttribute("name")]
    public string Name
    {
        get { return m_Name; }

        set { m_Name = value; }
    }

    /// <summary>
    /// Always text, so numbers, flags and dates must be formatted by the sender and parsed by the
    /// reader.
    /// </summary>
    [XmlAttribute("value")]
    public string Value
    {
        get { return m_Value; }

        set { m_Value = value; }
    }
}
