namespace VCCOMLib {
    using System.Runtime.InteropServices;

    // The source (event) interfaces of the VcCom type library, the event interfaces the
    // providers in Interop.VCCOMLib.cs implement, and their delegates.

    [ComImport]
    [Guid("17e01f15-5524-4852-a1bd-77675a1d19e6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVcComMonitorEvents {
        /// <summary>
        /// Dispatch-only: the source calls these through IDispatch, so their names and parameter
        /// lists must keep matching the type library, or a call finds no member.
        /// </summary>
        void SendToAll(string fromName, string fromId, string message);
        void SendToName(string fromName, string fromId, string toName, string message);
        void SendToId(string fromName, string fromId, string toId, string message);
    }

    /// <summary>
    /// This has the same three members as IVcComMonitorEvents under another GUID. A sink is chosen
    /// by its interface's GUID, so each interface needs its own declaration, event interface,
    /// provider and delegates below.
    /// </summary>
    [ComImport]
    [Guid("f38ff357-23fa-485b-aee1-55e46768fdca")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IVcComMonitorEvents {
        void SendToAll(string fromName, string fromId, string message);
        void SendToName(string fromName, string fromId, string toName, string message);
        void SendToId(string fromName, string fromId, string toId, string message);
    }

    [ComImport]
    [Guid("13dbeb99-db12-4cc2-bdb5-01fb021e7b57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVcComSessionEvents {
        void VcComReceive(string fromName, string fromId, string message);
    }

    [ComImport]
    [Guid("78ad617b-448e-47f2-8750-1289d61b0c90")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IVcComSessionEvents {
        void VcComReceive(string fromName, string fromId, string message);
    }

    /// <summary>
    /// There is one delegate per event method, and each must keep the parameters of its method in
    /// the same order.
    /// </summary>
    public delegate void IVcComMonitorEvents_SendToAllEventHandler(string fromName, string fromId, string message);
    public delegate void IVcComMonitorEvents_SendToNameEventHandler(string fromName, string fromId, string toName, string message);
    public delegate void IVcComMonitorEvents_SendToIdEventHandler(string fromName, string fromId, string toId, string message);
    public delegate void _IVcComMonitorEvents_SendToAllEventHandler(string fromName, string fromId, string message);
    public delegate void _IVcComMonitorEvents_SendToNameEventHandler(string fromName, string fromId, string toName, string message);
    public delegate void _IVcComMonitorEvents_SendToIdEventHandler(string fromName, string fromId, string toId, string message);
    public delegate void IVcComSessionEvents_VcComReceiveEventHandler(string fromName, string fromId, string message);
    public delegate void _IVcComSessionEvents_VcComReceiveEventHandler(string fromName, string fromId, string message);

    /// <summary>
    /// ComEventInterface names the source interface these events come from and the provider type
    /// that subscribes to it. Adding a handler to one of these events goes through that provider.
    /// </summary>
    [ComEventInterface(typeof(IVcComMonitorEvents), typeof(IVcComMonitorEvents_EventProvider))]
    public interface IVcComMonitorEvents_Event {
        event IVcComMonitorEvents_SendToAllEventHandler SendToAll;
        event IVcComMonitorEvents_SendToNameEventHandler SendToName;
        event IVcComMonitorEvents_SendToIdEventHandler SendToId;
    }

    [ComEventInterface(typeof(_IVcComMonitorEvents), typeof(_IVcComMonitorEvents_EventProvider))]
    public interface _IVcComMonitorEvents_Event {
        event _IVcComMonitorEvents_SendToAllEventHandler SendToAll;
        event _IVcComMonitorEvents_SendToNameEventHandler SendToName;
        event _IVcComMonitorEvents_SendToIdEventHandler SendToId;
    }

    [ComEventInterface(typeof(IVcComSessionEvents), typeof(IVcComSessionEvents_EventProvider))]
    public interface IVcComSessionEvents_Event {
        event IVcComSessionEvents_VcComReceiveEventHandler VcComReceive;
    }

    [ComEventInterface(typeof(_IVcComSessionEvents), typeof(_IVcComSessionEvents_EventProvider))]
    public interface _IVcComSessionEvents_Event {
        event _IVcComSessionEvents_VcComReceiveEventHandler VcComReceive;
    }

    /// <summary>
    /// The callback IVcComClient.Connect takes.
    /// </summary>
    public interface IVcComClientCallback {
    }
}
