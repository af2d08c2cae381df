/*
 * Carries a dispatch id and its arguments to an event handler, which may set Result; a null
 * argument array becomes empty.
 */
using System;

namespace Torrador.DeviceManager.Drivers
{
    public class DispatcherEventArgs : EventArgs
    {
        public DispatcherEventArgs(int dispId, params object[] arguments)
        {
            DispId = dispId;
            Arguments = arguments ?? Array.Empty<object>();
        }

        public int DispId { get; }

        public object[] Arguments { get; }

        public object Result { get; set; }
    }
}
