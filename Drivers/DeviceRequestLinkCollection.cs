/*
 * Keeps one link per device id, recording the last request id and its expiry. A lookup of an
 * unknown id creates a blank link, so GetLink, GetLastRequest and SetLastRequest never return or
 * update a missing entry.
 */
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.Drivers
{
    public class DeviceRequestLinkCollection : List<DeviceRequestLink>
    {
        /// <summary>
        /// Matches ids with ordinal string equality. A miss adds a link with Guid.Empty and
        /// TimeSpan.MinValue as its no-request values, so GetLastRequest on an unknown id also
        /// grows the list.
        /// </summary>
        public DeviceRequestLink GetLink(string deviceId)
        {
            lock (_lockMe)
            {
                DeviceRequestLink linkItem = null;
                foreach (var link in this)
                {
                    if (link.DeviceId == deviceId)
                    {
                        linkItem = link;
                        break;
                    }
                }

                if (linkItem == null)
                {
                    linkItem = new DeviceRequestLink();
                    linkItem.DeviceId = deviceId;
                    linkItem.RequestId = Guid.Empty;
                    linkItem.ExpiresAt = TimeSpan.MinValue;
                    this.Add(linkItem);
                }

                return linkItem;
            }
        }

        public DeviceRequestLink GetLastRequest(string deviceId)
        {
            return GetLink(deviceId);
        }

        public void SetLastRequest(string deviceId, Guid requestId, TimeSpan expiresAt)
        {
            var item = GetLink(deviceId);
            item.RequestId = requestId;
            item.ExpiresAt = expiresAt;
        }

        private object _lockMe = new();
    }
}
