using System;

namespace Torrador.DeviceManager.Devices
{
    /// <summary>
    /// A scanned document was uploaded under the id the POS gave.
    /// </summary>
    public class DocumentScannedEventArgs : EventArgs
    {
        /// <summary>
        /// The properties have public setters, and every handler of one raise gets the same
        /// instance. A handler that changes a value changes it for the handlers after it.
        /// </summary>
        public DocumentScannedEventArgs(Device device, string uniqueDocId)
        {
            Device = device;
            UniqueDocId = uniqueDocId;
        }

        public Device Device { get; set; }
        public string UniqueDocId { get; set; }
    }

    public class DocumentScanCancelledEventArgs : EventArgs
    {
        public DocumentScanCancelledEventArgs(Device device)
        {
            Device = device;
        }

        public Device Device { get; set; }
    }

    public class DocumentScanErrorEventArgs : EventArgs
    {
        public DocumentScanErrorEventArgs(Device device, string error)
        {
            Device = device;
            Error = error;
        }

        public Device Device { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// It carries no data; raising the event is the acknowledgement.
    /// </summary>
    public class ConnectionStatusAcknowledgementEventArgs : EventArgs
    {
    }
}
