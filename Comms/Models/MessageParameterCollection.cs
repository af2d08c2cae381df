using System.Collections.ObjectModel;

namespace Torrador.DeviceManager.Comms.Models;

/// <summary>
/// A collection of message paramters, containing all the parameters of a communication message to or from another device/station/client/server.
/// </summary>

[Serializable]
public class MessageParameterCollection : Collection<MessageParameter>
{
    /// <summary>
    /// Exact, case-sensitive lookup of the first match. Returns null when the name is absent, even
    /// though the type is non-nullable, so callers must check.
    /// </summary>
    public MessageParameter this[string parametername]
    {
        get
        {
            int index = this.GetIndex(parametername);

            if (index == -1)
            {
                return null!;
            }
            else
            {
                return this.Items[index];
            }
        }
    }

    /// <summary>
    /// Linear scan, so each lookup costs time in proportion to the parameter count. Returns -1 when
    /// not found.
    /// </summary>
    private int GetIndex(string parametername)
    {
        for (int i = 0; i < this.Count; i++)
        {
            if (this.Items[i].Name == parametername)
            {
                return i;
            }
        }
        return -1;
    }
}
