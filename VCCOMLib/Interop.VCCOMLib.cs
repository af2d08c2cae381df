/*
 * Bridges COM connection-point events to .NET events, and declares the IVcComClient COM interface
 * used to connect, set a name and send messages. Each event provider wraps a COM object's
 * IConnectionPointContainer. On the first handler added, it looks up one connection point by
 * interface ID and starts a list of sink helpers. Every handler gets its own sink, which is
 * advised to that connection point and keeps the returned cookie. COM then calls the sink, and the
 * sink forwards to its stored delegate. Removing the last sink releases the connection point, so
 * the next add repeats the lookup.
 */
namespace VCCOMLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;
    using ComTypes = global::System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Receives calls on the monitor event interface from COM and passes them to the delegate the
    /// provider stored. ClassInterfaceType.None exposes no class interface, so COM reaches the
    /// object only through the implemented event interface. FHidden keeps the type out of
    /// type-library browsing. Each instance serves one subscription, so normally one of the three
    /// delegate fields is set.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IVcComMonitorEvents_SinkHelper : IVcComMonitorEvents {
        /// <summary>
        /// Set only by the provider's SendToAll add accessor. It stays null on sinks created for
        /// SendToName or SendToId, so for those sinks a SendToAll call from COM does nothing.
        /// </summary>
        public IVcComMonitorEvents_SendToAllEventHandler m_SendToAllDelegate;
        public IVcComMonitorEvents_SendToNameEventHandler m_SendToNameDelegate;
        public IVcComMonitorEvents_SendToIdEventHandler m_SendToIdDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this sink. The provider's remove
        /// accessors pass it to Unadvise, so it must not change while the sink is advised.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Copies the field to a local before testing it, so a reassignment to null between the
        /// test and the call cannot cause a NullReferenceException. With no delegate stored, the
        /// call is ignored.
        /// </summary>
        public void SendToAll(string fromName, string fromId, string message) {
            IVcComMonitorEvents_SendToAllEventHandler h = m_SendToAllDelegate;
            if (h != null) { h(fromName, fromId, message); return; }
        }
        /// <summary>
        /// Same forwarding as SendToAll, with the recipient name passed through unchanged.
        /// </summary>
        public void SendToName(string fromName, string fromId, string toName, string message) {
            IVcComMonitorEvents_SendToNameEventHandler h = m_SendToNameDelegate;
            if (h != null) { h(fromName, fromId, toName, message); return; }
        }
        /// <summary>
        /// Same forwarding as SendToAll, with the recipient id passed through unchanged.
        /// </summary>
        public void SendToId(string fromName, string fromId, string toId, string message) {
            IVcComMonitorEvents_SendToIdEventHandler h = m_SendToIdDelegate;
            if (h != null) { h(fromName, fromId, toId, message); return; }
        }
        /// <summary>
        /// Internal, so only code in this assembly can create sinks. The cookie stays zero until
        /// the add accessor stores the value Advise returned.
        /// </summary>
        internal IVcComMonitorEvents_SinkHelper()
            : base() {
            this.m_dwCookie = 0;
            this.m_SendToAllDelegate = null;
            this.m_SendToNameDelegate = null;
            this.m_SendToIdDelegate = null;
        }
    }

    sealed partial class IVcComMonitorEvents_EventProvider : IVcComMonitorEvents_Event, IDisposable {
        /// <summary>
        /// COM object whose connection point is looked up. Set once by the constructor and not
        /// released by this class.
        /// </summary>
        ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One entry per handler added, shared by all three events. Null before Init runs and again
        /// after the last sink has been removed.
        /// </summary>
        global::System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means no connection exists yet. The add accessors test it to decide whether Init
        /// must run first.
        /// </summary>
        ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Called only from add accessors, under their lock. It finds the connection point for the
        /// monitor event interface and starts an empty sink list. If the container has no such
        /// connection point, FindConnectionPoint throws a COMException before either field is
        /// assigned.
        /// </summary>
        void Init() {
            ComTypes.IConnectionPoint connectionPoint = null;
            // Interface ID of the event interface, built from 16 raw bytes in the layout the
            // Guid(byte[]) constructor expects.
            Guid iid = new Guid(new byte[] { 21, 31, 224, 23, 36, 85, 82, 72, 161, 189, 119, 103, 90, 29, 25, 230 });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref iid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            // A new empty list replaces the reference the last removal set to null.
            this.m_aEventSinkHelpers = new global::System.Collections.ArrayList();
        }
        /// <summary>
        /// Each add creates a separate advised sink. Adding the same delegate twice gives two COM
        /// subscriptions, and the handler runs twice per event until it is removed twice.
        /// </summary>
        public event IVcComMonitorEvents_SendToAllEventHandler SendToAll {
            add {
                bool lockTaken = false;
                try {
                    // Locks on the provider itself. lockTaken tells the finally block whether an
                    // Exit is owed, so a failure inside Enter never leads to an unmatched Exit.
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    // Connects lazily: on the first subscription, and again after the last sink
                    // was removed and the connection point released.
                    if (this.m_ConnectionPoint == null) {
                        this.Init();
                    }
                    IVcComMonitorEvents_SinkHelper sink = new IVcComMonitorEvents_SinkHelper();
                    int cookie = 0;
                    // Registers the sink with the COM source before the delegate is stored. If
                    // Advise throws, the sink is discarded and the list is unchanged. The sink
                    // methods take no lock, so an event arriving before the next assignments finds
                    // a null delegate and is ignored.
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_SendToAllDelegate = value;
                    // The list keeps the sink reachable for the remove accessor, which needs its
                    // cookie to unadvise.
                    this.m_aEventSinkHelpers.Add(sink);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            // Removes at most one subscription: the first sink whose SendToAll delegate equals
            // value. Delegate equality requires the same target and method, and for multicast
            // delegates the same invocation list. When the list is null or no sink matches,
            // nothing happens.
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null) {
                        // count is read before RemoveAt. The break right after a removal stops the
                        // loop, so the list shrinking cannot push the index past its end.
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++) {
                            IVcComMonitorEvents_SinkHelper sink = (IVcComMonitorEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // Sinks created for SendToName or SendToId have a null SendToAll field
                            // and are skipped, though they share this list.
                            if (sink.m_SendToAllDelegate != null && sink.m_SendToAllDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                // The sink is taken out of the list first, then unadvised with the
                                // cookie Advise gave it.
                                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                // count is the size before removal, so count <= 1 means the list
                                // is now empty. With two sinks, the first removal sees count 2 and
                                // keeps the connection point. The second sees count 1, releases
                                // it, and nulls both fields, so the next add calls Init again.
                                if (count <= 1) {
                                    // Releases this runtime wrapper's reference to the COM
                                    // connection point. The field is nulled right after, so the
                                    // released wrapper is not used again.
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        /// <summary>
        /// Same subscription scheme as SendToAll, storing the handler in the sink's SendToName
        /// field and sharing the same sink list and connection point.
        /// </summary>
        public event IVcComMonitorEvents_SendToNameEventHandler SendToName {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null) {
                        this.Init();
                    }
                    IVcComMonitorEvents_SinkHelper sink = new IVcComMonitorEvents_SinkHelper();
                    int cookie = 0;
                    // Advise happens under the lock, so the cookie and the list entry are stored
                    // together before any other add or remove on this provider can run.
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_SendToNameDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null) {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++) {
                            IVcComMonitorEvents_SinkHelper sink = (IVcComMonitorEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // Only sinks created by this event's add accessor have SendToName set.
                            // A SendToAll or SendToId sink never matches here.
                            if (sink.m_SendToNameDelegate != null && sink.m_SendToNameDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                // The last sink is gone, whichever event it served. Release the
                                // shared connection point and reset state for a later Init.
                                if (count <= 1) {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        /// <summary>
        /// Same subscription scheme again, for SendToId.
        /// </summary>
        public event IVcComMonitorEvents_SendToIdEventHandler SendToId {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null) {
                        this.Init();
                    }
                    IVcComMonitorEvents_SinkHelper sink = new IVcComMonitorEvents_SinkHelper();
                    int cookie = 0;
                    // The cookie from Advise is stored on the sink, since this remove accessor
                    // passes it to Unadvise later.
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_SendToIdDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null) {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++) {
                            IVcComMonitorEvents_SinkHelper sink = (IVcComMonitorEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // Matches only sinks created by SendToId's add accessor, comparing
                            // delegates by equality rather than by reference.
                            if (sink.m_SendToIdDelegate != null && sink.m_SendToIdDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                // The connection point is released only when this removal empties
                                // the shared list. Other events' sinks keep it alive.
                                if (count <= 1) {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        /// <summary>
        /// Casting a COM object to IConnectionPointContainer queries it for that interface. An
        /// object without one fails here with InvalidCastException, not at the first add. Nothing
        /// is advised until a handler is added.
        /// </summary>
        public IVcComMonitorEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = (ComTypes.IConnectionPointContainer)container;
        }
        /// <summary>
        /// Hook that Dispose calls. Under C# rules, a partial void method with no implementing
        /// declaration is dropped, together with every call to it.
        /// </summary>
        partial void ReleaseEventSinks();
        /// <summary>
        /// Runs the release hook, then suppresses finalization. The method body itself neither
        /// unadvises sinks nor releases m_ConnectionPoint.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseEventSinks();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Same forwarding sink as IVcComMonitorEvents_SinkHelper, but implementing the
    /// underscore-prefixed monitor event interface and holding delegates of its matching handler
    /// types.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IVcComMonitorEvents_SinkHelper : _IVcComMonitorEvents {
        public _IVcComMonitorEvents_SendToAllEventHandler m_SendToAllDelegate;
        public _IVcComMonitorEvents_SendToNameEventHandler m_SendToNameDelegate;
        public _IVcComMonitorEvents_SendToIdEventHandler m_SendToIdDelegate;
        /// <summary>
        /// Cookie from Advise, which the remove accessors hand back to Unadvise.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// A local copy guards against the field being nulled between the test and the call. With
        /// no delegate, the event is dropped.
        /// </summary>
        public void SendToAll(string fromName, string fromId, string message) {
            _IVcComMonitorEvents_SendToAllEventHandler h = m_SendToAllDelegate;
            if (h != null) { h(fromName, fromId, message); return; }
        }
        public void SendToName(string fromName, string fromId, string toName, string message) {
            _IVcComMonitorEvents_SendToNameEventHandler h = m_SendToNameDelegate;
            if (h != null) { h(fromName, fromId, toName, message); return; }
        }
        public void SendToId(string fromName, string fromId, string toId, string message) {
            _IVcComMonitorEvents_SendToIdEventHandler h = m_SendToIdDelegate;
            if (h != null) { h(fromName, fromId, toId, message); return; }
        }
        /// <summary>
        /// Internal, so only code in this assembly can create sinks. All delegates start null and
        /// the cookie starts at zero until the add accessor fills them.
        /// </summary>
        internal _IVcComMonitorEvents_SinkHelper()
            : base() {
            this.m_dwCookie = 0;
            this.m_SendToAllDelegate = null;
            this.m_SendToNameDelegate = null;
            this.m_SendToIdDelegate = null;
        }
    }

    sealed partial class _IVcComMonitorEvents_EventProvider : _IVcComMonitorEvents_Event, IDisposable {
        /// <summary>
        /// Same provider scheme as IVcComMonitorEvents_EventProvider: all three events share one
        /// sink list and one connection point on the wrapped container.
        /// </summary>
        ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        global::System.Collections.ArrayList m_aEventSinkHelpers;
        ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Looks up this interface's own connection point, with the IID below. A container lacking
        /// it makes FindConnectionPoint throw before any field changes.
        /// </summary>
        void Init() {
            ComTypes.IConnectionPoint connectionPoint = null;
            // Interface ID as 16 raw bytes in the layout the Guid(byte[]) constructor expects.
            Guid iid = new Guid(new byte[] { 87, 243, 143, 243, 250, 35, 91, 72, 174, 225, 85, 228, 103, 104, 253, 202 });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref iid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            this.m_aEventSinkHelpers = new global::System.Collections.ArrayList();
        }
        /// <summary>
        /// One advised sink per handler added. A delegate added twice is called twice per event.
        /// </summary>
        public event _IVcComMonitorEvents_SendToAllEventHandler SendToAll {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null) {
                        this.Init();
                    }
                    _IVcComMonitorEvents_SinkHelper sink = new _IVcComMonitorEvents_SinkHelper();
                    int cookie = 0;
                    // Advise runs under the provider lock. An event fired before the delegate is
                    // stored on the next lines reaches a sink with a null delegate and is ignored.
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_SendToAllDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            // Removes only the first sink whose SendToAll delegate equals value, and does nothing
            // when none matches.
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null) {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++) {
                            _IVcComMonitorEvents_SinkHelper sink = (_IVcComMonitorEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            if (sink.m_SendToAllDelegate != null && sink.m_SendToAllDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                // count was taken before the removal, so a value of 1 means the
                                // list just became empty. Only then are the connection point and
                                // list released and nulled.
                                if (count <= 1) {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        /// <summary>
        /// Same scheme, storing the handler in the sink's SendToName field.
        /// </summary>
        public event _IVcComMonitorEvents_SendToNameEventHandler SendToName {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null) {
                        this.Init();
                    }
                    _IVcComMonitorEvents_SinkHelper sink = new _IVcComMonitorEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_SendToNameDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null) {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++) {
                            _IVcComMonitorEvents_SinkHelper sink = (_IVcComMonitorEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // Sinks created for the other two events leave this field null and are
                            // passed over.
                            if (sink.m_SendToNameDelegate != null && sink.m_SendToNameDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                if (count <= 1) {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        /// <summary>
        /// Same scheme for SendToId.
        /// </summary>
        public event _IVcComMonitorEvents_SendToIdEventHandler SendToId {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null) {
                        this.Init();
                    }
                    _IVcComMonitorEvents_SinkHelper sink = new _IVcComMonitorEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_SendToIdDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null) {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++) {
                            _IVcComMonitorEvents_SinkHelper sink = (_IVcComMonitorEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // Equality, not reference identity, decides the match, so an equal
                            // delegate built separately still removes the subscription.
                            if (sink.m_SendToIdDelegate != null && sink.m_SendToIdDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                if (count <= 1) {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        /// <summary>
        /// Casting queries the object for IConnectionPointContainer, so an unsuitable object fails
        /// here with InvalidCastException.
        /// </summary>
        public _IVcComMonitorEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = (ComTypes.IConnectionPointContainer)container;
        }
        partial void ReleaseEventSinks();
        /// <summary>
        /// Calls the release hook, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseEventSinks();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Forwards the session interface's single VcComReceive call from COM to one stored delegate,
    /// hidden from type-library browsing and exposed only through the event interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IVcComSessionEvents_SinkHelper : _IVcComSessionEvents {
        /// <summary>
        /// Set by the provider's VcComReceive add accessor. While it is null, incoming calls are
        /// ignored.
        /// </summary>
        public _IVcComSessionEvents_VcComReceiveEventHandler m_VcComReceiveDelegate;
        /// <summary>
        /// Cookie from Advise, needed by the remove accessor to unadvise this sink.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Copies the delegate to a local before testing it, so a concurrent change to null cannot
        /// cause a NullReferenceException.
        /// </summary>
        public void VcComReceive(string fromName, string fromId, string message) {
            _IVcComSessionEvents_VcComReceiveEventHandler h = m_VcComReceiveDelegate;
            if (h != null) { h(fromName, fromId, message); return; }
        }
        /// <summary>
        /// Internal, so only code in this assembly creates these sinks.
        /// </summary>
        internal _IVcComSessionEvents_SinkHelper()
            : base() {
            this.m_dwCookie = 0;
            this.m_VcComReceiveDelegate = null;
        }
    }

    sealed partial class _IVcComSessionEvents_EventProvider : _IVcComSessionEvents_Event, IDisposable {
        /// <summary>
        /// COM object holding the session connection point. Set by the constructor.
        /// </summary>
        ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One sink per VcComReceive handler added. Null before Init and after the last removal.
        /// </summary>
        global::System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null until the first add, and again after the last remove.
        /// </summary>
        ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Runs only from the add accessor under its lock. Finds the session connection point and
        /// starts an empty sink list.
        /// </summary>
        void Init() {
            ComTypes.IConnectionPoint connectionPoint = null;
            // Interface ID as 16 raw bytes in the layout the Guid(byte[]) constructor expects.
            Guid iid = new Guid(new byte[] { 123, 97, 173, 120, 142, 68, 242, 71, 135, 80, 18, 137, 214, 27, 12, 144 });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref iid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            this.m_aEventSinkHelpers = new global::System.Collections.ArrayList();
        }
        /// <summary>
        /// With only one event, the sink list holds exactly the VcComReceive subscriptions, one
        /// sink per handler added.
        /// </summary>
        public event _IVcComSessionEvents_VcComReceiveEventHandler VcComReceive {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null) {
                        this.Init();
                    }
                    _IVcComSessionEvents_SinkHelper sink = new _IVcComSessionEvents_SinkHelper();
                    int cookie = 0;
                    // The sink is advised before its delegate is set. An event in that gap finds a
                    // null delegate and is dropped.
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_VcComReceiveDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            // Removes the first sink whose delegate equals value and unadvises it with that sink's
            // cookie. Does nothing if the list is null or nothing matches.
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null) {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++) {
                            _IVcComSessionEvents_SinkHelper sink = (_IVcComSessionEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // Delegate equality compares target and method, so a separately built
                            // but equal delegate still matches.
                            if (sink.m_VcComReceiveDelegate != null && sink.m_VcComReceiveDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                // count is the size before RemoveAt. With one sink left, this
                                // removal empties the list, so the connection point is released
                                // and Init will run on the next add.
                                if (count <= 1) {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        /// <summary>
        /// Casting queries the object for IConnectionPointContainer. Nothing is advised until the
        /// first add.
        /// </summary>
        public _IVcComSessionEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = (ComTypes.IConnectionPointContainer)container;
        }
        partial void ReleaseEventSinks();
        /// <summary>
        /// Calls the release hook, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseEventSinks();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Same single-delegate forwarding sink as _IVcComSessionEvents_SinkHelper, implementing
    /// IVcComSessionEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IVcComSessionEvents_SinkHelper : IVcComSessionEvents {
        /// <summary>
        /// Set by the provider's add accessor. While it is null, VcComReceive does nothing.
        /// </summary>
        public IVcComSessionEvents_VcComReceiveEventHandler m_VcComReceiveDelegate;
        public int m_dwCookie;
        /// <summary>
        /// The local copy keeps the test and the call on the same delegate, even if the field
        /// changes meanwhile.
        /// </summary>
        public void VcComReceive(string fromName, string fromId, string message) {
            IVcComSessionEvents_VcComReceiveEventHandler h = m_VcComReceiveDelegate;
            if (h != null) { h(fromName, fromId, message); return; }
        }
        internal IVcComSessionEvents_SinkHelper()
            : base() {
            this.m_dwCookie = 0;
            this.m_VcComReceiveDelegate = null;
        }
    }

    sealed partial class IVcComSessionEvents_EventProvider : IVcComSessionEvents_Event, IDisposable {
        /// <summary>
        /// COM object whose connection point is looked up on the first add.
        /// </summary>
        ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        global::System.Collections.ArrayList m_aEventSinkHelpers;
        ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Looks up the IVcComSessionEvents connection point by its IID and creates an empty sink
        /// list. If the lookup throws, the fields stay unchanged and the add fails.
        /// </summary>
        void Init() {
            ComTypes.IConnectionPoint connectionPoint = null;
            // Interface ID as 16 raw bytes in the layout the Guid(byte[]) constructor expects.
            Guid iid = new Guid(new byte[] { 153, 235, 219, 19, 18, 219, 194, 76, 189, 181, 1, 251, 2, 30, 123, 87 });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref iid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            this.m_aEventSinkHelpers = new global::System.Collections.ArrayList();
        }
        /// <summary>
        /// Same lazy-connect, one-sink-per-handler scheme as the other providers, guarded by a lock
        /// on the provider.
        /// </summary>
        public event IVcComSessionEvents_VcComReceiveEventHandler VcComReceive {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null) {
                        this.Init();
                    }
                    IVcComSessionEvents_SinkHelper sink = new IVcComSessionEvents_SinkHelper();
                    int cookie = 0;
                    // Advise gives the cookie that the remove accessor will pass back to Unadvise.
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_VcComReceiveDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            // Unsubscribes the first sink whose delegate equals value. Later duplicates of the
            // same delegate stay advised.
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null) {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++) {
                            IVcComSessionEvents_SinkHelper sink = (IVcComSessionEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // A sink whose delegate was never set is never matched, even when
                            // value is null.
                            if (sink.m_VcComReceiveDelegate != null && sink.m_VcComReceiveDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                // Emptying the list releases the connection point and nulls both
                                // fields, so the next add reconnects through Init.
                                if (count <= 1) {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        /// <summary>
        /// Casting to IConnectionPointContainer queries the COM object for that interface, and
        /// fails with InvalidCastException if it is missing.
        /// </summary>
        public IVcComSessionEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = (ComTypes.IConnectionPointContainer)container;
        }
        partial void ReleaseEventSinks();
        /// <summary>
        /// Calls the release hook, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseEventSinks();
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Imported IUnknown-based COM interface, so calls go through its vtable rather than IDispatch.
    /// Each method is dispatched by slot, so declaration order must match the COM interface:
    /// adding, removing or reordering members breaks every later call. None is PreserveSig, so a
    /// failing HRESULT is thrown as an exception.
    /// </summary>
    [ComImport]
    [Guid("DF97825E-528A-4F5D-A0CC-2BA543D11246")]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVcComClient {
        /// <summary>
        /// The callback is passed as a COM interface pointer, so the native side can call back into
        /// the managed object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Connect([MarshalAs(UnmanagedType.Interface)] IVcComClientCallback pCallback);
        /// <summary>
        /// Takes no arguments and returns nothing. Any error comes back only as a failing HRESULT,
        /// thrown as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Disconnect();
        /// <summary>
        /// Each string crosses as a BSTR, and a null string is passed as a null BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SendToAll([MarshalAs(UnmanagedType.BStr)] string message);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SendToName([MarshalAs(UnmanagedType.BStr)] string toName, [MarshalAs(UnmanagedType.BStr)] string message);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SendToId([MarshalAs(UnmanagedType.BStr)] string toId, [MarshalAs(UnmanagedType.BStr)] string message);
        /// <summary>
        /// The returned BSTR is converted to a managed string and freed by the marshaler.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();
        /// <summary>
        /// The new name crosses as a BSTR, and GetName reads a name back the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetName([MarshalAs(UnmanagedType.BStr)] string newName);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetName();
        /// <summary>
        /// The From variants take the sender's name and id explicitly, in the same order as the
        /// fromName and fromId parameters of the event sinks.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SendToAllFrom([MarshalAs(UnmanagedType.BStr)] string fromName, [MarshalAs(UnmanagedType.BStr)] string fromId, [MarshalAs(UnmanagedType.BStr)] string message);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SendToNameFrom([MarshalAs(UnmanagedType.BStr)] string fromName, [MarshalAs(UnmanagedType.BStr)] string fromId, [MarshalAs(UnmanagedType.BStr)] string toName, [MarshalAs(UnmanagedType.BStr)] string message);
        /// <summary>
        /// Same as SendToIdFrom's sibling SendToNameFrom, but addressing the recipient by id. All
        /// four strings are marshaled as BSTRs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SendToIdFrom([MarshalAs(UnmanagedType.BStr)] string fromName, [MarshalAs(UnmanagedType.BStr)] string fromId, [MarshalAs(UnmanagedType.BStr)] string toId, [MarshalAs(UnmanagedType.BStr)] string message);
    }
}
