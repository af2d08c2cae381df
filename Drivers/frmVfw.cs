/*
 * A topmost, fixed-size dialog that streams a Video for Windows camera through an AVICapture
 * control and lets the user take, cancel or pause. The constructor sizes the form from the capture
 * resolution, configures the capture control and starts streaming. Each frame then calls
 * FrameCallbackHandler, which keeps pictureBox1.Image current. In viewfinder mode, pictureBox1 is
 * a smaller window the user drags around inside the capture area, and it shows the matching crop
 * of each frame. Otherwise it is hidden and holds the whole frame. Take raises OnPictureTaken with
 * the image in pictureBox1, and Cancel raises OnPictureCancelled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers
{
    public class frmVfw : Form
    {
        /// <summary>
        /// The gap between the form edge and the capture control, which sits at (MARGIN_X,
        /// MARGIN_Y).
        /// </summary>
        private const int MARGIN_X = 10;
        private const int MARGIN_Y = 10;

        #region Events/Delegates
        public event PictureTakenHandler OnPictureTaken;
        public event PictureCancelledHandler OnPictureCancelled;
        #endregion

        #region Attributes
        /// <summary>
        /// Chooses between the cropping viewfinder and the hidden full-frame box. Every handler
        /// branches on it.
        /// </summary>
        private bool _displayViewFinder = true;

        //used for draggable camera
        private bool _dragging;
        /// <summary>
        /// Where the mouse grabbed the box, relative to the box's top-left, so it can be kept under
        /// the cursor.
        /// </summary>
        private Point _mouseOffset;

        /// <summary>
        /// The only use shown is hiding the Take button in the constructor.
        /// </summary>
        private bool _testMode;

        private IContainer components;
        private AVICapture aviCapture1;
        private PictureBox pictureBox1;
        private Button cmdTakePicture;
        private Button cmdCancel;
        private Button cmdPause;
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// For a 320x240 resolution the form becomes 345 by 340: 10*2+320+5 wide and 10*2+240+80
        /// high, which leaves room for the buttons.
        /// </summary>
        public frmVfw(int driverIndex, int frameRate, Size resolution, Size viewfindersize, bool displayviewfinder, bool testMode)
        {
            InitializeComponent();
            _displayViewFinder = displayviewfinder;

            Text = Strings.TITLE_PHOTO;
            cmdPause.Text = Strings.PHOTO_PAUSE;
            cmdTakePicture.Text = Strings.PHOTO_TAKE;
            cmdCancel.Text = Strings.PHOTO_CANCEL;

            _testMode = testMode;
            if (testMode)
                cmdTakePicture.Visible = false;

            // Container is W x H with pictureBox1 slap bang in the centre
            Size = new Size(MARGIN_X * 2 + resolution.Width + MARGIN_X / 2, MARGIN_Y * 2 + resolution.Height + 80);
            if (_displayViewFinder)
            {
                // This centres the viewfinder over the capture area. For example, a 320x240
                // resolution with a 160x120 viewfinder gives (80+10, 60+10) = (90, 70).
                pictureBox1.Location = new Point((resolution.Width - viewfindersize.Width) / 2 + MARGIN_X, (resolution.Height - viewfindersize.Height) / 2 + MARGIN_Y);
                pictureBox1.Size = viewfindersize;
            }
            else
            {
                //hide the picture box
                pictureBox1.Location = new Point(MARGIN_X, MARGIN_Y);
                // The hidden box is full size, so it receives whole frames and Take returns the
                // complete picture.
                pictureBox1.Size = resolution;
                pictureBox1.Visible = false;
            }

            aviCapture1.DriverIndex = driverIndex;
            aviCapture1.Location = new Point(MARGIN_X, MARGIN_Y);
            aviCapture1.SetVideoFormat(resolution);
            aviCapture1.SetFrameRate(frameRate);
            // The handler is attached before StartStreaming, so the first frame is not missed.
            aviCapture1.OnFrameReveived += new AVICapture.FrameCallbackEvent(FrameCallbackHandler);
            aviCapture1.StartStreaming();
            ControlBox = false;
        }

        ~frmVfw()
        {
            aviCapture1.StopStreaming();
            aviCapture1.Dispose();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs once per captured frame and keeps pictureBox1.Image current, because Take reads
        /// whatever image is there. The image it replaces is disposed.
        /// </summary>
        private void FrameCallbackHandler(IntPtr handleCapture, IntPtr videoHeader)
        {
            if (!_displayViewFinder)
            {
                // The old image is read before the replacement and disposed after it, so the box
                // never holds a disposed image.
                Image shown = pictureBox1.Image;
                pictureBox1.Image = aviCapture1.GetBitmapFromUnmanagedPtr(videoHeader);
                shown?.Dispose();
            }
            else
            {
                if (_dragging)
                {
                    //When the user is moving the camera blank the image
                    Image blanked = pictureBox1.Image;
                    // During a drag, Take returns this small blank bitmap rather than a frame.
                    pictureBox1.Image = new Bitmap(MARGIN_X, MARGIN_Y);
                    blanked?.Dispose();
                    return;
                }

                Bitmap aviImage = aviCapture1.GetBitmapFromUnmanagedPtr(videoHeader);

                Bitmap newImage = new Bitmap(pictureBox1.Width, pictureBox1.Height);
                // These offsets place the capture origin relative to the viewfinder. With the
                // capture at (10, 10) and the box at (90, 70) they are (-80, -60), so frame pixel
                // (80, 60) lands at the box's top-left and the box shows exactly the region it
                // covers.
                var offsetX = aviCapture1.Left - pictureBox1.Left;
                var offsetY = aviCapture1.Top - pictureBox1.Top;

                Graphics g = Graphics.FromImage(newImage);
                // If there is no frame, the box shows white with a red notice instead of a
                // picture.
                if (aviImage != null)
                    g.DrawImageUnscaledAndClipped(aviImage, new Rectangle(offsetX, offsetY, aviCapture1.Width, aviCapture1.Height));
                else
                {
                    g.Clear(Color.White);
                    using (Font font = new Font("MS Sans Serif", 8))
                        g.DrawString("Cannot connect to camera", font, Brushes.Red, new PointF(0, 0));
                }

                g.Dispose();
                g = null;
                aviImage?.Dispose();
                Image replaced = pictureBox1.Image;
                pictureBox1.Image = newImage;
                replaced?.Dispose();

            }

        }

        private void cmdTakePicture_Click(object sender, EventArgs e)
        {
            try
            {
                // Handlers receive the live image, and the next frame callback disposes it. A
                // handler that keeps the picture must copy it.
                Image img = pictureBox1.Image;
                if (OnPictureTaken != null)
                    OnPictureTaken(this, img);
            }
            catch(Exception ex)
            {
                // Exceptions thrown by handlers are shown to the user and not rethrown.
                MessageBox.Show(ex.Message);
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            if (OnPictureCancelled != null)
                OnPictureCancelled(this);
        }

        private void cmdPause_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // The streaming state is toggled, and the button text switches to the opposite action.
            if (aviCapture1.IsStreaming)
            {
                cmdPause.Text = Strings.PHOTO_PLAY;
                aviCapture1.StopStreaming();

                // Without a viewfinder, pausing swaps the live control for the hidden box, which
                // holds the last frame received. With a viewfinder, both stay visible.
                if (!_displayViewFinder)
                    aviCapture1.Visible = false;

                if (!_displayViewFinder)
                    pictureBox1.Visible = true;
            }
            else
            {
                cmdPause.Text = Strings.PHOTO_PAUSE;

                if (!_displayViewFinder)
                    aviCapture1.Visible = true;

                aviCapture1.StartStreaming();

                if (!_displayViewFinder)
                    pictureBox1.Visible = false;
            }
            Cursor = Cursors.Default;
        }

        // once the mouse is clicked we can drag the camera feed around - used for alignment of the image
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            _dragging = true;
            // e is relative to pictureBox1, so this is the grab point inside the box.
            _mouseOffset = new Point(e.X, e.Y);
        }

        // lets see the camera feed as we drag it so we can properly position it
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                // Adding the cursor's movement since the grab keeps that point under the cursor.
                int x = pictureBox1.Left + e.Location.X - _mouseOffset.X;
                int y = pictureBox1.Top + e.Location.Y - _mouseOffset.Y;

                // The clamps keep the box inside the capture area. For example, a 160-wide box
                // over a capture spanning x 10 to 330 has x held within 10 to 170.
                if (x < aviCapture1.Left) x = aviCapture1.Left;
                if (y < aviCapture1.Top) y = aviCapture1.Top;

                if (x + pictureBox1.Width > aviCapture1.Left + aviCapture1.Width) x = aviCapture1.Left + aviCapture1.Width - pictureBox1.Width;
                if (y + pictureBox1.Height > aviCapture1.Top + aviCapture1.Height) y = aviCapture1.Top + aviCapture1.Height - pictureBox1.Height;

                pictureBox1.Location = new Point(x, y);
            }
        }

        // stop dragging when the mouse button has been released
        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            // Frames resume drawing real crops, at the box's new position, on the next callback.
            _dragging = false;
        }
        #endregion

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBox1 = new PictureBox();
            this.cmdTakePicture = new Button();
            this.cmdCancel = new Button();
            this.cmdPause = new Button();
            this.aviCapture1 = new AVICapture();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox1.Cursor = Cursors.SizeAll;
            this.pictureBox1.Location = new Point(54, 66);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(180, 147);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseDown += new MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseMove += new MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseUp += new MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // cmdTakePicture
            // 
            this.cmdTakePicture.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdTakePicture.Location = new Point(174, 254);
            this.cmdTakePicture.Name = "cmdTakePicture";
            this.cmdTakePicture.Size = new Size(75, 50);
            this.cmdTakePicture.TabIndex = 2;
            this.cmdTakePicture.Text = "&Take";
            this.cmdTakePicture.UseVisualStyleBackColor = true;
            this.cmdTakePicture.Click += new EventHandler(this.cmdTakePicture_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Location = new Point(255, 254);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(75, 50);
            this.cmdCancel.TabIndex = 3;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
            // 
            // cmdPause
            // 
            this.cmdPause.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.cmdPause.Location = new Point(10, 254);
            this.cmdPause.Name = "cmdPause";
            this.cmdPause.Size = new Size(75, 50);
            this.cmdPause.TabIndex = 4;
            this.cmdPause.Text = "&Pause";
            this.cmdPause.UseVisualStyleBackColor = true;
            this.cmdPause.Click += new EventHandler(this.cmdPause_Click);
            // 
            // aviCapture1
            // 
            this.aviCapture1.BorderStyle = BorderStyle.FixedSingle;
            this.aviCapture1.DriverIndex = 0;
            this.aviCapture1.Location = new Point(MARGIN_X, MARGIN_Y);
            this.aviCapture1.Name = "aviCapture1";
            this.aviCapture1.Size = new Size(83, 50);
            this.aviCapture1.TabIndex = 0;
            // 
            // frmVfw
            // 
            this.AcceptButton = this.cmdTakePicture;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new Size(339, 311);
            this.Controls.Add(this.cmdPause);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdTakePicture);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.aviCapture1);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmVfw";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Take Picture - Torrador Device Manager";
            this.TopMost = true;
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
