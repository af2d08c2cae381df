/*
 * Holds the last request id and its expiry recorded for one device.
 */
using System;

namespace Torrador.DeviceManager.Drivers
{
    public class DeviceRequestLink
    {
        public string DeviceId { get; set; }

        public Guid RequestId { get; set; }

        public TimeSpan ExpiresAt { get; set; }
    }
}
