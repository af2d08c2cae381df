/*
 * Base type for the devices a DeviceCollection holds: it keeps a numeric id, a parent id, a name,
 * a driver string and a back-reference to the owning collection, which DeviceCollection sets on
 * insert and clears on removal. Subclasses override the virtual members to describe themselves.
 * Three helpers turn a comma-separated list of decimal byte values into a string, and they differ
 * only in the encoding used.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
    public class Device
    {
        #region "Private Members"

        private int m_DeviceId;
        private int m_ParentDeviceId;
        /// <summary>
        /// Back-reference owned by DeviceCollection: InsertItem assigns it and RemoveItem clears
        /// it, so a device outside any collection has null here.
        /// </summary>
        private DeviceCollection m_DeviceCollection;
        private string _deviceName = "";
        private string _deviceDriver = "";

        #endregion

        #region "Constructors"

        /// <summary>
        /// Both ids start at 0. DeviceCollection matches devices by DeviceId, so two devices left
        /// at 0 replace each other when added.
        /// </summary>
        public Device()
        {
            m_DeviceId = 0;
            m_ParentDeviceId = 0;
        }

        public Device(int deviceId)
        {
            m_DeviceId = deviceId;
            m_ParentDeviceId = 0;
        }

        public Device(int deviceId, int parentDeviceId)
        {
            m_DeviceId = deviceId;
            m_ParentDeviceId = parentDeviceId;
        }
        #endregion
       
        #region "Properties"

        public virtual string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        public virtual string DeviceDriver
        {
            get { return _deviceDriver; }
            set { _deviceDriver = value; }
        }
        public virtual int DeviceId
        {
            get { return m_DeviceId; }
            set { m_DeviceId = value; }
        }

        public virtual int ParentDeviceId
        {
            get { return m_ParentDeviceId; }
            set { m_ParentDeviceId = value; }
        }

        public virtual DeviceCollection DeviceCollection
        {
            get { return m_DeviceCollection; }
            set { m_DeviceCollection = value; }
        }

        #endregion

        #region "Device Class (from here)"

        public virtual string ToFriendlyName()
        {
            // Falls back to the runtime type name, for example "GateKicker", unless overridden.
            return GetType().Name;
        }

        public virtual string GetDeviceDetails()
        {
            return string.Empty;
        }

        public virtual string GetDeviceDescription()
        {
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Parses a list such as "65,66" into one byte per comma-separated entry, then decodes
        /// those bytes with code page 28591. StringFromUnicodeList and StringFromANSIList follow
        /// the same steps with another encoding.
        /// </summary>
        public string StringFromAsciiList(string asciiList)
        {
            {
                // Only the exact empty string returns early; null reaches Split and throws
                // NullReferenceException.
                if (asciiList == "")
                {
                    return "";
                }

                var codes = asciiList.Split(',');

                var bytes = new byte[codes.Length];

                for (int i = 0; i < codes.Length; i++)
                {
                    // Convert.ToByte parses each entry as a decimal integer and allows surrounding
                    // spaces. A value above 255 or below 0 throws OverflowException, and an empty
                    // entry, as in "65,,66" or a trailing comma, throws FormatException.
                    bytes[i] = Convert.ToByte(codes[i]);
                }

                return System.Text.Encoding.GetEncoding(28591).GetString(bytes);
            }
        }

        public string StringFromUnicodeList(string unicodeList)
        {
            {
                if (unicodeList == "")
                {
                    return "";
                }

                var codes = unicodeList.Split(',');

                var bytes = new byte[codes.Length];

                for (int i = 0; i < codes.Length; i++)
                {
                    // Entries are bytes, not code points. Encoding.Unicode is UTF-16
                    // little-endian, so "72,0,105,0" gives "Hi", and a value above 255 throws here
                    // as in StringFromAsciiList.
                    bytes[i] = Convert.ToByte(codes[i]);
                }

                return System.Text.Encoding.Unicode.GetString(bytes);
            }
        }

        /// <summary>
        /// Decodes with Encoding.Default, the system code page (UTF-8 under Mono on Linux, where values
        /// above 127 must form valid UTF-8 sequences or they decode as replacement characters).
        /// </summary>
        public string StringFromANSIList(string ansiList)
        {
            {
                if (ansiList == "")
                {
                    return "";
                }

                var codes = ansiList.Split(',');

                var bytes = new byte[codes.Length];

                for (int i = 0; i < codes.Length; i++)
                {
                    bytes[i] = Convert.ToByte(codes[i]);
                }

                return System.Text.Encoding.Default.GetString(bytes);
            }
        }
    }
}
