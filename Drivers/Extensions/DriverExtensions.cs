using System;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers.Extensions
{
    public static class DriverExtensions
    {
        /// <summary>
        /// Runs the action on the control's thread, waiting for it there when called from another.
        /// </summary>
        public static void InvokeOrCall(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// The name a client program is shown under: its connect name, e.g. "pos" shows as "POS".
        /// </summary>
        public static string GetAppNameFromClient(this string client)
        {
            return (client ?? string.Empty).ToUpperInvariant();
        }
    }
}
