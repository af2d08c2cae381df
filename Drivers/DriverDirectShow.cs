using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Forms;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// SYSTEM:<br />
    /// DirectShow<br />
    /// <br />
    /// OVERVIEW:<br />
    /// This driver drives a webcam using DirectShow.
    /// </summary>
    public class DriverDirectShow : Torrador.DeviceManager.Devices.DirectShow, Interfaces.IDriver, Interfaces.IDriverTestable
    {
        /// <summary>
        /// These hold the requested output size, set by RequestPhoto, because the picture-taken
        /// handler receives only the captured image.
        /// </summary>
        private int width;
        private int height;

        /// <summary>
        /// The photo received event.
        /// </summary>
        public override event PhotoReceivedHandler OnPhotoReceived;

        /// <summary>
        /// The photo cancelled event.
        /// </summary>
        public override event PhotoCancelledHandler OnPhotoCancelled;

        /// <summary>
        /// The photo error event.
        /// </summary>
        public override event PhotoErrorHandler OnPhotoError;

        /// <summary>
        /// Initializes the device driver.
        /// </summary>
        public void DeviceInitialize()
        {

        }

        /// <summary>
        /// Terminates the device driver.
        /// </summary>
        public void DeviceTerminate()
        {

        }

        /// <summary>
        /// Runs a device test.
        /// </summary>
        public void DeviceTest()
        {
            // do a test photo
            RequestPhoto(200, 200, true);
        }

        /// <summary>
        /// Returns a device friendly name.<br />
        /// The device profile makes this core feature mandatory and is for user reference when viewing alerts and alert history.
        /// </summary>
        /// <returns>The device friendly name.</returns>
        public override string ToFriendlyName()
        {
            return "DirectShow";
        }

        /// <summary>
        /// Returns a more detailed device friendly name.<br />
        /// The device profile makes this core feature mandatory and is for user reference when viewing alerts and alert history.
        /// </summary>
        /// <returns>The detailed device friendlyname.</returns>
        public override string GetDeviceDetails()
        {
            return "DirectShow " + VideoDeviceNumber.ToString();
        }

        /// <summary>
        /// Grabs a photo using the device.
        /// </summary>
        public override void RequestPhoto(int width, int height)
        {
            // Callers using this overload always get a capture outside test mode.
            RequestPhoto(width, height, false);
        }

        /// <summary>
        /// Grabs a photo using the device.
        /// </summary>
        public void RequestPhoto(int width, int height, bool testMode)
        {
            // show the progress bar
            frmProgress frmProgress = new frmProgress();
            frmProgress.MainText = Strings.VFW_PROGRESS_MAIN;
            frmProgress.SubText = Strings.VFW_PROGRESS_SUB;
            // Show and Refresh paint the progress form, and DoEvents processes pending messages so
            // it is visible while the capture form is built.
            frmProgress.Show();
            frmProgress.Refresh();
            Application.DoEvents();

            try
            {
                // These are set before the dialog opens because the picture-taken handler reads
                // them while ShowDialog is running.
                this.width = width;
                this.height = height;

                // display a popup asking the user to take/cancel a picture
                using (frmDirectShowCapture dsform = new frmDirectShowCapture(VideoDeviceNumber, new Size(ResolutionWidth, ResolutionHeight), VideoBitsPerPixel, testMode))
                {
                    dsform.OnPictureTaken += new PictureTakenHandler(dsform_OnPictureTaken);
                    dsform.OnPictureCancelled += new PictureCancelledHandler(dsform_OnPictureCancelled);
                    // ShowDialog blocks until the capture form closes, and the picture events fire
                    // during that time.
                    dsform.ShowDialog();
                }
            }
            catch (Exception e)
            {
                // The error is shown to the user and is also raised to OnPhotoError subscribers.
                MessageBox.Show(e.Message);

                // error
                OnPhotoError?.Invoke(this, new PhotoErrorEventArgs(this, e.Message));
            }
            finally
            {
                // The progress form is hidden and disposed whether the capture completed, was
                // cancelled or threw.
                frmProgress.Hide();
                frmProgress.Dispose();
            }
        }

        private void dsform_OnPictureCancelled(object sender)
        {
            OnPhotoCancelled?.Invoke(this, new PhotoCancelledEventArgs(this));
        }

        private void dsform_OnPictureTaken(object sender, Image picture)
        {
            // The output is always exactly width by height, whatever the source aspect ratio. A
            // 640x480 frame requested at 200x200 is stretched to a square.
            Image bitmap = new Bitmap(width, height);

            Graphics graph = Graphics.FromImage(bitmap);
            // Nearest-neighbour takes one source pixel for each output pixel and does no
            // smoothing.
            graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graph.DrawImage(picture, 0, 0, width, height);
            graph.Dispose();

            using (MemoryStream stream = new MemoryStream())
            {
                // Subscribers receive JPEG-encoded bytes, not the Image object.
                bitmap.Save(stream, ImageFormat.Jpeg);

                byte[] photo = stream.ToArray();

                OnPhotoReceived?.Invoke(this, new PhotoReceivedEventArgs(this, photo));
            }
        }
    }
}
