/*
 * Takes photos through a Video for Windows capture device and raises them as resized image bytes.
 * DeviceInitialize checks the configured device number against the installed AVICap drivers and,
 * when a viewfinder is shown, that it fits inside the capture resolution. RequestPhoto shows a
 * progress window while it opens a capture form, then records the requested size. The form's taken
 * and cancelled events close it and raise the matching photo event. _vfwform is the shared state:
 * it is non-null while a capture form is open, and each close path resets it to null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Drivers.Forms;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverVfw : Vfw, IDriver, IDriverTestable
    {

        #region Private Members
        private frmVfw _vfwform;
        private int _width;
        private int _height;
        #endregion

        #region Events
        public override event PhotoReceivedHandler OnPhotoReceived;
        public override event PhotoCancelledHandler OnPhotoCancelled;
        public override event PhotoErrorHandler OnPhotoError;
        #endregion

        #region IDriver Members
        public void DeviceInitialize()
        {
            // Device numbers index the installed driver list, so with two drivers only 0 and 1
            // pass.
            if (VfwDeviceNumber > AVICapture.GetInstalledDrivers().Count - 1)
            {
                throw new DriverInitialisationFailure(Strings.EXCEPTION_CONFIGURATION_VFW_NODEVICE.Format(VfwDeviceNumber.ToString()));
            }

            // The viewfinder size is checked only when it is displayed.
            if (DisplayViewFinder)
            {
                if (ViewFinderWidth > ResolutionWidth)
                {
                    throw new DriverInitialisationFailure(Strings.EXCEPTION_CONFIGURATION_VFW_VIEWPORT_TOOWIDE);
                }

                if (ViewFinderHeight > ResolutionHeight)
                {
                    throw new DriverInitialisationFailure(Strings.EXCEPTION_CONFIGURATION_VFW_VIEWPORT_TOOHIGH);
                }
            }
        }

        public void DeviceTerminate()
        {
            _vfwform?.Dispose();
            _vfwform = null;
        }

        public void DeviceTest()
        {
            // Test mode is passed on to the capture form, and the photo is scaled to 200 by 200.
            RequestPhoto(200, 200, true);
        }
        #endregion

        #region Device Members
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_VFW;
        }

        public override string GetDeviceDetails()
        {
            int id = VfwDeviceNumber;
            AVICapture.AVICapDrivers drivers = AVICapture.GetInstalledDrivers();
            // The driver is looked up by the same index that DeviceInitialize checked.
            return drivers[id].DriverName;
        }
        #endregion

        #region IVfw Members 
        public override void RequestPhoto(int width, int height)
        {
            RequestPhoto(width, height, false);
        }

        public void RequestPhoto(int width, int height, bool testMode)
        {
            // With AutoReset off, a request made while a capture form is open is ignored. With it
            // on, the open form is disposed below and replaced.
            if (!AutoReset && _vfwform != null)
            {
                return;
            }

            frmProgress frm = new frmProgress();
            frm.MainText = Strings.VFW_PROGRESS_MAIN;
            frm.SubText = Strings.VFW_PROGRESS_SUB;
            frm.Show();
            frm.Refresh();
            // Hack to fix lock out.
            Application.DoEvents();

            try
            {
                // The requested size is kept until vfwform_OnPictureTaken scales the picture to
                // it.
                _width = width;
                _height = height;
                if (_vfwform != null)
                {
                    _vfwform.Dispose();
                    _vfwform = null;
                }

                _vfwform = new frmVfw(VfwDeviceNumber, FrameRate, new Size(ResolutionWidth, ResolutionHeight), new Size(ViewFinderWidth, ViewFinderHeight), DisplayViewFinder, testMode);
                _vfwform.Show();
                _vfwform.BringToFront();
                // Both handlers are on the new form only, so events from a disposed form are not
                // heard.
                _vfwform.OnPictureTaken += new PictureTakenHandler(vfwform_OnPictureTaken);
                _vfwform.OnPictureCancelled += new PictureCancelledHandler(vfwform_OnPictureCancelled);
            }
            catch (Exception e)
            {
                // Errors are both shown to the user and raised as OnPhotoError. Clearing _vfwform
                // lets the next request proceed even when AutoReset is off.
                MessageBox.Show(e.Message);
                _vfwform = null;
                OnPhotoError?.Invoke(this, new PhotoErrorEventArgs(this, e.Message));
            }
            finally
            {
                // The progress window is removed on both success and failure.
                frm.Hide();
                frm.Dispose();
            }
        }

        private void vfwform_OnPictureCancelled(object sender)
        {
            if (_vfwform != null)
            {
                _vfwform.Close();
                _vfwform.Dispose();
                _vfwform = null;
            }

            OnPhotoCancelled?.Invoke(this, new PhotoCancelledEventArgs(this));
        }

        private void vfwform_OnPictureTaken(object sender, Image picture)
        {
            if (_vfwform != null)
            {
                _vfwform.Close();
                _vfwform.Dispose();
                _vfwform = null;
            }

            // The picture is stretched to the requested size without keeping its aspect ratio, so
            // a 640 by 480 capture drawn into 200 by 200 is squeezed horizontally.
            Image resized = new Bitmap(_width, _height);
            Graphics g = Graphics.FromImage(resized);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.DrawImage(picture, 0, 0, _width, _height);

            g.Dispose();

            OnPhotoReceived?.Invoke(this, new PhotoReceivedEventArgs(this, DriverUtilities.ImageToBytes(resized)));
        }
        #endregion
    }
}
