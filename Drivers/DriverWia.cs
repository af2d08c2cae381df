/*
 * Wraps the WIA photo capture in the driver interfaces. RequestPhoto calls WiaPhoto.RequestPhoto
 * and reports the outcome by raising one of three events: an error, a cancel, or a received photo
 * as bytes. DeviceTest runs that same capture at 100 by 100. DeviceInitialize refuses Windows NT
 * major version 6, and DeviceTerminate does nothing.
 */
using System;
using System.Drawing;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverWia : Wia, IDriver, IDriverTestable
    {
        #region Events/Delegates
        /// <summary>
        /// These events are raised only from RequestPhoto. Each is null when it has no subscriber,
        /// so every raise is guarded.
        /// </summary>
        public override event PhotoReceivedHandler OnPhotoReceived;
        public override event PhotoCancelledHandler OnPhotoCancelled;
        public override event PhotoErrorHandler OnPhotoError;
        #endregion

        #region Methods
        public void DeviceInitialize()
        {
            // On Windows, major version 6 means Vista, 7 or 8.x, and on those versions initialisation
            // is refused. Elsewhere (Mono) the version is the kernel's and says nothing about WIA.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 6)
                throw new DriverInitialisationFailure(Strings.WIA_NOT_VISTA);
        }

        public void DeviceTerminate()
        {
        }

        public void DeviceTest()
        {
            // Both sizes are positive, so WiaPhoto scales the picture to 100 by 100. The outcome
            // arrives through the events, not as a return value.
            RequestPhoto(100, 100);
        }
        #endregion

        #region Overrides
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_WIA;
        }

        public override void RequestPhoto(int width, int height)
        {
            Image img;

            try
            {
                img = WiaPhoto.RequestPhoto(width, height);
            }
            catch (Exception e)
            {
                // Any exception becomes an error event that carries only its message. The return
                // skips the cancel and received events.
                if (OnPhotoError != null)
                    OnPhotoError(this, new PhotoErrorEventArgs(this, e.Message));
                return;
            }

            // WiaPhoto returns null when nothing was transferred, and that is reported as a
            // cancel.
            if (img == null)
            {
                if (OnPhotoCancelled != null)
                    OnPhotoCancelled(this, new PhotoCancelledEventArgs(this));
            }
            else
            {
                if (OnPhotoReceived != null)
                    OnPhotoReceived(this, new PhotoReceivedEventArgs(this, DriverUtilities.ImageToBytes(img)));
                // Handlers get the bytes from ImageToBytes, not the Image. The event runs
                // synchronously, so the image is disposed only after every handler has returned.
                img.Dispose();
            }
        }
        #endregion
    }
}
