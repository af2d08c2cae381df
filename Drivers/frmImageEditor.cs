namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Turns or flips a scanned page before it is kept; OK keeps the change, Cancel the original.
    /// </summary>
    public class frmImageEditor : Form
    {
        private readonly PictureBox pictureBox;
        private Bitmap _image;

        public frmImageEditor()
        {
            pictureBox = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, Name = "pictureBox" };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Name = "btnCancel" };
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Name = "btnOk" };
            var btnFlip = new Button { Text = "Flip", Name = "btnFlip" };
            var btnRotateRight = new Button { Text = "Rotate right", Width = 90, Name = "btnRotateRight" };
            var btnRotateLeft = new Button { Text = "Rotate left", Width = 90, Name = "btnRotateLeft" };
            btnRotateLeft.Click += (s, e) => Transform(RotateFlipType.Rotate270FlipNone);
            btnRotateRight.Click += (s, e) => Transform(RotateFlipType.Rotate90FlipNone);
            btnFlip.Click += (s, e) => Transform(RotateFlipType.RotateNoneFlipX);
            // With RightToLeft flow the first control added sits rightmost: Cancel at the far
            // right, then OK, Flip, Rotate right, and Rotate left at the left.
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk, btnFlip, btnRotateRight, btnRotateLeft });
            // The picture is added before the panel so the panel is docked first and the picture
            // fills only the space left. In the other order the picture runs under the buttons.
            Controls.Add(pictureBox);
            Controls.Add(buttons);
            // Enter presses OK and Esc presses Cancel. Each button's DialogResult closes the modal
            // form with that result.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(640, 520);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Edit Image";
        }

        public void LoadImage(Image image)
        {
            // A copy is taken so turning and flipping never alter the caller's image. The caller
            // keeps ownership of its own image.
            _image = new Bitmap(image);
            pictureBox.Image = _image;
        }

        public Image GetModifiedImage()
        {
            // This returns a new copy that the caller owns and must dispose. The form disposes
            // _image itself.
            return new Bitmap(_image);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _image?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// LoadImage must come first; until then _image is null and any button click throws.
        /// </summary>
        private void Transform(RotateFlipType transform)
        {
            // RotateFlip changes the bitmap in place. A 90-degree turn swaps the sides, so 800x600
            // becomes 600x800. The image is set again so the Zoom layout uses the new shape.
            _image.RotateFlip(transform);
            pictureBox.Image = _image;
            pictureBox.Invalidate();
        }
    }
}
