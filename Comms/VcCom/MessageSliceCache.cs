using System.Collections.Generic;

namespace Torrador.DeviceManager.Comms.VcCom;

/// <summary>
/// A cache of slices for use by all communicators
/// singleton
/// </summary>
public sealed class MessageSliceCache
{
    /// <summary>
    /// This one list is shared by every communicator and is not synchronized itself. Callers must
    /// hold a lock while using it. Slices of different messages are told apart by Id.
    /// </summary>
    public List<MessageSlice> Slices
    {
        get { return _slices; }
    }

    private List<MessageSlice> _slices = new();

    #region singleton stuffs

    private MessageSliceCache() { }

    public static MessageSliceCache Instance
    { get { return Nested.instance; } }

    /// <summary>
    /// The instance is created on first access to Instance, and static initialization runs it only
    /// once.
    /// </summary>
    private class Nested
    {
        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static Nested()
        {

        }

        internal static readonly MessageSliceCache instance = new MessageSliceCache();
    }

    #endregion

}
