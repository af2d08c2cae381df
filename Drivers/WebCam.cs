using System;
using System.Runtime.InteropServices;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Wraps a Capture device and owns the unmanaged buffer behind the last snapped frame.
    /// </summary>
    public class WebCam
    {
        #region Variables
        private Capture _cam;
        /// <summary>
        /// Unmanaged buffer from the last Click; the bitmap returned by Snap is built over this
        /// memory.
        /// </summary>
        private IntPtr m_ip;
        #endregion

        #region Constructor
        public WebCam(int iDeviceNum, int iWidth, int iHeight, short iBPP, System.Windows.Forms.Control hControl)
        {
            m_ip = IntPtr.Zero;
            _cam = new Capture(iDeviceNum, iWidth, iHeight, iBPP, hControl);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Can be called repeatedly: each resource is released once and its field cleared.
        /// </summary>
        public void Disconnect()
        {
            //If there is already an image then destroy it.
            if (_cam != null)
            {
                _cam.Dispose();
                _cam = null;
            }

            if (m_ip != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip);
                m_ip = IntPtr.Zero;
            }
        }

        public System.Drawing.Bitmap Snap()
        {
            //if we have previously snapped then destroy it
            if (m_ip != IntPtr.Zero)
            {
                // Freeing the previous frame here means a bitmap from an earlier Snap no longer
                // has valid pixel memory.
                Marshal.FreeCoTaskMem(m_ip);
                m_ip = IntPtr.Zero;
            }

            //Call the click function in the dll to generate a frame
            m_ip = _cam.Click();

            //create a new bitmap from our pointer returned
            System.Drawing.Bitmap oBitmap = new System.Drawing.Bitmap(_cam.Width, _cam.Height, _cam.Stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, m_ip);

            //rotate the image
            oBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);

            //return our bitmap
            return oBitmap;
        }
        #endregion
    }
}
