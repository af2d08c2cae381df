namespace Torrador.DeviceManager.Drivers.Forms
{
    /// <summary>
    /// Live view of a DirectShow camera. Take hands the current frame to OnPictureTaken, Cancel
    /// raises OnPictureCancelled; in test mode there is only the live view and Cancel.
    /// </summary>
    public class frmDirectShowCapture : Form
    {
        private const int MARGIN = 10;

        public event PictureTakenHandler OnPictureTaken;
        public event PictureCancelledHandler OnPictureCancelled;

        private readonly WebCam _camera;
        private readonly Panel pnlPreview;
        private readonly Button cmdTakePicture;
        private readonly Button cmdCancel;

        public frmDirectShowCapture(int videoDeviceNumber, Size resolution, short bitsPerPixel, bool testMode)
        {
            pnlPreview = new Panel { Location = new Point(MARGIN, MARGIN), Size = resolution, Name = "pnlPreview" };
            cmdTakePicture = new Button { Size = new Size(100, 30), Location = new Point(resolution.Width + MARGIN - 210, resolution.Height + 2 * MARGIN), Name = "cmdTakePicture", Text = Strings.PHOTO_TAKE, Visible = !testMode };
            cmdCancel = new Button { Size = new Size(100, 30), Location = new Point(resolution.Width + MARGIN - 100, resolution.Height + 2 * MARGIN), Name = "cmdCancel", Text = Strings.PHOTO_CANCEL };
            cmdTakePicture.Click += cmdTakePicture_Click;
            cmdCancel.Click += cmdCancel_Click;
            Controls.AddRange(new Control[] { pnlPreview, cmdTakePicture, cmdCancel });

            ClientSize = new Size(resolution.Width + 2 * MARGIN, resolution.Height + 3 * MARGIN + 30);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Strings.TITLE_PHOTO;

            _camera = new WebCam(videoDeviceNumber, resolution.Width, resolution.Height, bitsPerPixel, pnlPreview);
            FormClosed += (s, e) => _camera.Disconnect();
        }

        private void cmdTakePicture_Click(object sender, EventArgs e)
        {
            // The frame lives in the camera's buffer, so the picture handed on is a copy.
            Image picture;
            using (var frame = _camera.Snap())
            {
                picture = new Bitmap(frame);
            }

            OnPictureTaken?.Invoke(this, picture);
            DialogResult = DialogResult.OK;
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            OnPictureCancelled?.Invoke(this);
            DialogResult = DialogResult.Cancel;
        }
    }
}
