using System;

namespace Torrador.DeviceManager.Devices
{
    /// <summary>
    /// A photo taken by a camera device, as JPEG bytes.
    /// </summary>
    public class PhotoReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// The array is stored as given, not copied. A handler that changes its bytes changes them
        /// for every later handler.
        /// </summary>
        public PhotoReceivedEventArgs(Device device, byte[] image)
        {
            Device = device;
            Image = image;
        }

        public Device Device { get; set; }
        public byte[] Image { get; set; }
    }

    public class PhotoCancelledEventArgs : EventArgs
    {
        public PhotoCancelledEventArgs(Device device)
        {
            Device = device;
        }

        public Device Device { get; set; }
    }

    /// <summary>
    /// The message is plain text for display; no error code is carried.
    /// </summary>
    public class PhotoErrorEventArgs : EventArgs
    {
        public PhotoErrorEventArgs(Device device, string message)
        {
            Device = device;
            Message = message;
        }

        public Device Device { get; set; }
        public string Message { get; set; }
    }
}
