using System;
using System.Linq;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Exception encapsulating all errors returned by the AVICap API
    /// </summary>
    public class AVIException : Exception
    {
        /// <summary>
        /// New instance from exception
        /// </summary>
        /// <param name="message">Error message</param>
        public AVIException(string message) : base(message) { }
    }
}
