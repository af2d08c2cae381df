using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Photo from an image file the user picks: the picture is stretched to the requested size and
    /// sent as JPEG.
    /// </summary>
    public class DriverPhotoSelector : PhotoSelector, IDriver
    {
        public override event PhotoReceivedHandler OnPhotoReceived;
        public override event PhotoCancelledHandler OnPhotoCancelled;
        public override event PhotoErrorHandler OnPhotoError;

        /// <summary>
        /// There is nothing to open or close, because a fresh file dialog is shown for each
        /// request.
        /// </summary>
        public void DeviceInitialize()
        {
        }

        public void DeviceTerminate()
        {
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_PHOTOSELECTOR;
        }

        public override void RequestPhoto(int width, int height)
        {
            // OpenFileDialog needs an STA thread, so RequestPhoto must be called from the UI
            // thread. ShowDialog blocks that thread until the user closes the dialog.
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = Strings.FRIENDLYNAME_PHOTOSELECTOR;
                dialog.Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All files|*.*";

                // Any result other than OK, including closing the window, is reported as a
                // cancellation, not an error.
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    OnPhotoCancelled?.Invoke(this, new PhotoCancelledEventArgs(this));
                    return;
                }

                byte[] photo;
                try
                {
                    using (var picture = Image.FromFile(dialog.FileName))
                    using (var resized = new Bitmap(width, height))
                    {
                        using (var g = Graphics.FromImage(resized))
                        {
                            // The aspect ratio is not kept. For example, a 1200x800 picture drawn
                            // into 300x300 is shrunk by 4 across and by about 2.67 down.
                            g.DrawImage(picture, 0, 0, width, height);
                        }
                        // The bytes are taken while the resized bitmap is still alive, before the
                        // using blocks dispose it.
                        photo = DriverUtilities.ImageToBytes(resized);
                    }
                }
                catch (Exception ex)
                {
                    // GDI+ reports a file that is not a picture as out of memory, so the file is named.
                    OnPhotoError?.Invoke(this, new PhotoErrorEventArgs(this, "Cannot read " + Path.GetFileName(dialog.FileName) + " as a picture: " + ex.Message));
                    return;
                }

                // This is raised outside the try, so an exception thrown by a handler is not
                // reported as a photo error.
                OnPhotoReceived?.Invoke(this, new PhotoReceivedEventArgs(this, photo));
            }
        }
    }
}
