namespace Torrador.DeviceManager.Drivers.Forms
{
    /// <summary>
    /// Live view of a DirectShow camera. Take hands the current frame to OnPictureTaken, Cancel
    /// raises OnPictureCancelled; in test mode there is only the live view and Cancel. The form has
    /// no close box, as frmVfw; where the window manager closes it all the same, that counts as Cancel,
    /// so every capture ends in one of the two events.
    /// </summary>
    public class frmDirectShowCapture : Form
    {
        private const int MARGIN = 10;

        /// <summary>
        /// The live view is the camera's frame scaled to fit this box (aspect kept); a camera with
        /// no configured resolution is shown at this size.
        /// </summary>
        private static readonly Size PreviewBox = new Size(640, 480);

        public event PictureTakenHandler OnPictureTaken;
        public event PictureCancelledHandler OnPictureCancelled;

        private readonly WebCam _camera;
        private readonly Panel pnlPreview;
        private readonly Button cmdTakePicture;
        private readonly Button cmdCancel;
        private bool _answered;

        public frmDirectShowCapture(int videoDeviceNumber, Size resolution, short bitsPerPixel, bool testMode)
        {
            Size preview = FitPreview(resolution);
            pnlPreview = new Panel { Location = new Point(MARGIN, MARGIN), Size = preview, Name = "pnlPreview", BorderStyle = BorderStyle.FixedSingle };
            cmdTakePicture = new Button { Size = new Size(100, 30), Location = new Point(preview.Width + MARGIN - 210, preview.Height + 2 * MARGIN), Name = "cmdTakePicture", Text = Strings.PHOTO_TAKE, Visible = !testMode };
            cmdCancel = new Button { Size = new Size(100, 30), Location = new Point(preview.Width + MARGIN - 100, preview.Height + 2 * MARGIN), Name = "cmdCancel", Text = Strings.PHOTO_CANCEL };
            cmdTakePicture.Click += cmdTakePicture_Click;
            cmdCancel.Click += cmdCancel_Click;
            Controls.AddRange(new Control[] { pnlPreview, cmdTakePicture, cmdCancel });

            ClientSize = new Size(preview.Width + 2 * MARGIN, preview.Height + 3 * MARGIN + 30);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            CancelButton = cmdCancel;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Text = Strings.TITLE_PHOTO;

            _camera = new WebCam(videoDeviceNumber, resolution.Width, resolution.Height, bitsPerPixel, pnlPreview);
            FormClosed += (s, e) =>
            {
                _camera.Disconnect();
                if (!_answered)
                    cmdCancel_Click(this, EventArgs.Empty);
            };
        }

        private static Size FitPreview(Size resolution)
        {
            if (resolution.Width <= 0 || resolution.Height <= 0)
                return PreviewBox;

            double scale = Math.Min(1.0, Math.Min((double)PreviewBox.Width / resolution.Width, (double)PreviewBox.Height / resolution.Height));
            return new Size(Math.Max(1, (int)(resolution.Width * scale)), Math.Max(1, (int)(resolution.Height * scale)));
        }

        /// <summary>
        /// A failure to grab the frame is shown to the user and the form stays open, as frmVfw's Take.
        /// </summary>
        private void cmdTakePicture_Click(object sender, EventArgs e)
        {
            try
            {
                // The frame lives in the camera's buffer, so the picture handed on is a copy.
                Image picture;
                using (var frame = _camera.Snap())
                {
                    picture = new Bitmap(frame);
                }

                _answered = true;
                OnPictureTaken?.Invoke(this, picture);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Under Mono the cancel button closes the form before its Click runs, so the FormClosed
        /// handler may have answered already.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            if (_answered)
                return;

            _answered = true;
            OnPictureCancelled?.Invoke(this);
            DialogResult = DialogResult.Cancel;
        }
    }
}
