using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Page capture for the document scanner: the camera's live view, Scan Page adding the current
    /// frame as a page, and the pages as ScannedImageControl tiles (Edit, Delete) beside it. Review
    /// closes with OK once there is a page; Cancel closes with Cancel. Closing hides the form, so it
    /// can be shown again with its pages and camera, and the camera is let go when it is disposed.
    /// </summary>
    public class frmDocumentScannerCapture : Form
    {
        private const int MARGIN = 10;
        // A tile (178 wide, margin 2 a side), the vertical scroll bar and the border.
        private static readonly int TILES_WIDTH = 182 + SystemInformation.VerticalScrollBarWidth + 6;
        private static readonly Size PreviewBox = new Size(560, 420);

        private readonly WebCam _camera;
        private readonly Panel pnlPreview;
        private readonly FlowLayoutPanel pnlPages;
        private readonly Button btnScan;
        private readonly Button btnReview;
        private readonly Button btnCancel;
        private readonly Label lblPages;

        public frmDocumentScannerCapture(int videoDeviceNumber, Size resolution, short bitsPerPixel)
        {
            Size preview = FitPreview(resolution);
            int buttonsTop = preview.Height + 2 * MARGIN;

            pnlPreview = new Panel { Name = "pnlPreview", Location = new Point(MARGIN, MARGIN), Size = preview, BorderStyle = BorderStyle.FixedSingle };
            pnlPages = new FlowLayoutPanel
            {
                Name = "pnlPages",
                Location = new Point(preview.Width + 2 * MARGIN, MARGIN),
                Size = new Size(TILES_WIDTH, preview.Height),
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BorderStyle = BorderStyle.FixedSingle,
            };
            btnScan = new Button { Name = "btnScan", Text = "&Scan Page", Location = new Point(MARGIN, buttonsTop), Size = new Size(120, 40) };
            lblPages = new Label { Name = "lblPages", Location = new Point(MARGIN + 130, buttonsTop + 12), Size = new Size(200, 20) };
            btnCancel = new Button { Name = "btnCancel", Text = "&Cancel", Location = new Point(preview.Width + 2 * MARGIN + TILES_WIDTH - 200, buttonsTop), Size = new Size(90, 40) };
            btnReview = new Button { Name = "btnReview", Text = "&Review", Location = new Point(preview.Width + 2 * MARGIN + TILES_WIDTH - 100, buttonsTop), Size = new Size(100, 40) };
            btnScan.Click += btnScan_Click;
            btnReview.Click += (s, e) => DialogResult = DialogResult.OK;
            btnCancel.Click += (s, e) => DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { pnlPreview, pnlPages, btnScan, lblPages, btnCancel, btnReview });

            ClientSize = new Size(preview.Width + TILES_WIDTH + 3 * MARGIN, buttonsTop + 40 + MARGIN);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = btnScan;
            CancelButton = btnCancel;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Text = "Scan Document - Torrador Device Manager";
            ShowPageCount();

            _camera = new WebCam(videoDeviceNumber, resolution.Width, resolution.Height, bitsPerPixel, pnlPreview);
        }

        /// <summary>The pages in the order scanned, as they are now (after any edits).</summary>
        public IList<Image> GetPages()
        {
            return pnlPages.Controls.OfType<ScannedImageControl>().Select(tile => tile.GetBitmap()).ToList();
        }

        private static Size FitPreview(Size resolution)
        {
            if (resolution.Width <= 0 || resolution.Height <= 0)
                return PreviewBox;

            double scale = Math.Min(1.0, Math.Min((double)PreviewBox.Width / resolution.Width, (double)PreviewBox.Height / resolution.Height));
            return new Size(Math.Max(1, (int)(resolution.Width * scale)), Math.Max(1, (int)(resolution.Height * scale)));
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            try
            {
                // The frame lives in the camera's buffer, so the page keeps a copy.
                Image page;
                using (var frame = _camera.Snap())
                {
                    page = new Bitmap(frame);
                }

                var tile = new ScannedImageControl { Margin = new Padding(2) };
                // Font scaling can widen the tile, so it is fitted to the strip beside its scroll bar.
                tile.Width = pnlPages.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - tile.Margin.Horizontal;
                tile.SetPicture(page);
                tile.OnDeleteClicked += Tile_OnDeleteClicked;
                pnlPages.Controls.Add(tile);
                pnlPages.ScrollControlIntoView(tile);
                ShowPageCount();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Tile_OnDeleteClicked(object sender, EventArgs e)
        {
            var tile = (ScannedImageControl)sender;
            pnlPages.Controls.Remove(tile);
            tile.GetBitmap()?.Dispose();
            tile.Dispose();
            ShowPageCount();
        }

        private void ShowPageCount()
        {
            int count = pnlPages.Controls.Count;
            lblPages.Text = count == 1 ? "1 page" : count + " pages";
            btnReview.Enabled = count > 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _camera?.Disconnect();
                foreach (var tile in pnlPages.Controls.OfType<ScannedImageControl>().ToList())
                    tile.GetBitmap()?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
