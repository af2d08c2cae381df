// Stand-in for the DirectShow sample-grabber capture class Capture (a filter graph of video input device,
// sample grabber set to RGB24, and a video renderer owned by a window), which is Windows-only and cannot
// be had here. It declares only what WebCam.cs uses. There is one video input device, number 0, whose
// picture is generated: a moving scene (a rotating radar sweep over a grid, a scrolling ticker and the
// time, frame number and format) at the size asked for. The preview is live in the Control given: a
// WinForms Timer redraws the frame about 25 times a second and the control's Paint event draws it
// stretched over its client area, as the video window would be. Click() draws the current frame into a
// new CoTaskMem buffer in the sample grabber's layout, BGR rows bottom-up, each Stride bytes (padded to
// 4), and hands it to the caller, who frees it with Marshal.FreeCoTaskMem (WebCam builds a
// Format24bppRgb Bitmap over it and flips it upright).
// Pixel size: Windows GDI+ reads a Format24bppRgb Bitmap over a caller's buffer at 3 bytes a pixel, but
// libgdiplus (Mono) reads it at 4 (BGRx), so a packed RGB24 buffer comes out squeezed and striped there.
// So the class asks the GDI+ in use once, with a 2-pixel bitmap over a probe buffer, and lays frames out
// at the pixel size it reads: 3 bytes (the sample grabber's RGB24) on GDI+, 4 on libgdiplus; Stride
// follows.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>Video capture device with a live preview and single-frame grabs.</summary>
    public class Capture : IDisposable
    {
        private const int DefaultWidth = 640;
        private const int DefaultHeight = 480;
        private const int MaxSide = 8192;
        private const int PreviewFramesPerSecond = 25;

        // Bytes per pixel at which the GDI+ in use reads a Format24bppRgb Bitmap over a caller's buffer.
        private static readonly int s_bytesPerPixel = ProbeBytesPerPixel();

        private readonly object _sync = new object();
        private readonly short _requestedBitsPerPixel;
        private readonly DateTime _startedAt = DateTime.Now;
        private Control _preview;
        private System.Windows.Forms.Timer _previewTimer;
        private Bitmap _frame;           // the frame as drawn; also what the preview paints
        private bool _disposed;

        /// <summary>
        /// Opens video input device iDeviceNum at iWidth x iHeight (640x480 when either is 0 or less).
        /// iBPP is the depth asked of the capture pin (0 leaves the device's own); frames handed out
        /// are RGB24 whatever it is. hControl, if not null, shows the live preview.
        /// </summary>
        public Capture(int iDeviceNum, int iWidth, int iHeight, short iBPP, Control hControl)
        {
            if (iDeviceNum != 0)
                throw new ArgumentOutOfRangeException("iDeviceNum", iDeviceNum, "There is no video input device " + iDeviceNum + "; the only one is device 0.");
            if (iBPP < 0)
                throw new ArgumentOutOfRangeException("iBPP", iBPP, "Bits per pixel cannot be negative.");
            int width = iWidth > 0 && iHeight > 0 ? iWidth : DefaultWidth;
            int height = iWidth > 0 && iHeight > 0 ? iHeight : DefaultHeight;
            if (width > MaxSide || height > MaxSide)
                throw new ArgumentOutOfRangeException("iWidth", "The device does not support " + width + "x" + height + ".");

            Width = width;
            Height = height;
            Stride = ((width * s_bytesPerPixel) + 3) & ~3;
            _requestedBitsPerPixel = iBPP;
            _frame = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            DrawFrame();

            if (hControl != null)
            {
                _preview = hControl;
                _preview.Paint += OnPreviewPaint;
                _previewTimer = new System.Windows.Forms.Timer { Interval = 1000 / PreviewFramesPerSecond };
                _previewTimer.Tick += OnPreviewTick;
                _previewTimer.Start();
                _preview.Invalidate();
            }
        }

        /// <summary>Frame width in pixels.</summary>
        public int Width { get; }

        /// <summary>Frame height in pixels.</summary>
        public int Height { get; }

        /// <summary>
        /// Bytes per row of a frame buffer from Click: Width times the pixel size (3, or 4 under
        /// libgdiplus), rounded up to a multiple of 4.
        /// </summary>
        public int Stride { get; }

        /// <summary>
        /// Grabs the current frame: a new buffer (Marshal.AllocCoTaskMem, Stride * Height bytes) of
        /// BGR rows, bottom row first, that a Format24bppRgb Bitmap of Width, Height and Stride shows.
        /// The caller owns it and frees it with FreeCoTaskMem.
        /// </summary>
        public IntPtr Click()
        {
            lock (_sync)
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().Name);
                DrawFrame();

                IntPtr buffer = Marshal.AllocCoTaskMem(Stride * Height);
                try
                {
                    PixelFormat layout = s_bytesPerPixel == 3 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppRgb;
                    BitmapData bits = _frame.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, layout);
                    try
                    {
                        var row = new byte[Stride];
                        for (int y = 0; y < Height; y++)
                        {
                            Marshal.Copy(IntPtr.Add(bits.Scan0, y * bits.Stride), row, 0, Width * s_bytesPerPixel);
                            Marshal.Copy(row, 0, IntPtr.Add(buffer, (Height - 1 - y) * Stride), Stride);
                        }
                    }
                    finally
                    {
                        _frame.UnlockBits(bits);
                    }
                }
                catch
                {
                    Marshal.FreeCoTaskMem(buffer);
                    throw;
                }
                return buffer;
            }
        }

        /// <summary>Stops the preview and lets go of the control. Safe to call more than once.</summary>
        public void Dispose()
        {
            System.Windows.Forms.Timer timer;
            Control preview;
            lock (_sync)
            {
                if (_disposed)
                    return;
                _disposed = true;
                timer = _previewTimer;
                preview = _preview;
                _previewTimer = null;
                _preview = null;
            }
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
            if (preview != null)
            {
                preview.Paint -= OnPreviewPaint;
                if (!preview.IsDisposed)
                    preview.Invalidate();
            }
            lock (_sync)
            {
                _frame.Dispose();
            }
        }

        // Lays two pixels out at 3 bytes each and sees where the GDI+ in use finds the second one.
        private static int ProbeBytesPerPixel()
        {
            IntPtr probe = Marshal.AllocHGlobal(8);
            try
            {
                Marshal.Copy(new byte[] { 10, 20, 30, 40, 50, 60, 70, 80 }, 0, probe, 8);
                using (var bitmap = new Bitmap(2, 1, 8, PixelFormat.Format24bppRgb, probe))
                    return bitmap.GetPixel(1, 0).B == 40 ? 3 : 4;
            }
            catch (Exception)
            {
                return 3;
            }
            finally
            {
                Marshal.FreeHGlobal(probe);
            }
        }

        private void OnPreviewTick(object sender, EventArgs e)
        {
            Control preview;
            lock (_sync)
            {
                if (_disposed)
                    return;
                DrawFrame();
                preview = _preview;
            }
            if (preview != null && !preview.IsDisposed)
                preview.Invalidate();
        }

        private void OnPreviewPaint(object sender, PaintEventArgs e)
        {
            var control = (Control)sender;
            lock (_sync)
            {
                if (_disposed)
                    return;
                e.Graphics.InterpolationMode = InterpolationMode.Bilinear;
                e.Graphics.DrawImage(_frame, control.ClientRectangle);
            }
        }

        // Draws the frame for the current moment into _frame. Called under _sync.
        private void DrawFrame()
        {
            TimeSpan elapsed = DateTime.Now - _startedAt;
            int frameNumber = (int)(elapsed.TotalMilliseconds * PreviewFramesPerSecond / 1000.0);
            int w = Width, h = Height;
            double t = elapsed.TotalSeconds;
            using (Graphics g = Graphics.FromImage(_frame))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                using (var back = new LinearGradientBrush(new Rectangle(0, 0, w, h), Color.FromArgb(10, 40, 30), Color.FromArgb(20, 90, 70), LinearGradientMode.ForwardDiagonal))
                    g.FillRectangle(back, 0, 0, w, h);

                // Grid.
                int step = Math.Max(8, Math.Min(w, h) / 12);
                using (var grid = new Pen(Color.FromArgb(60, 160, 120)))
                {
                    for (int x = 0; x < w; x += step)
                        g.DrawLine(grid, x, 0, x, h);
                    for (int y = 0; y < h; y += step)
                        g.DrawLine(grid, 0, y, w, y);
                }

                // Radar sweep: one turn every four seconds, with a fading trail and a blip.
                float cx = w / 2f, cy = h / 2f, r = Math.Min(w, h) * 0.38f;
                using (var ring = new Pen(Color.FromArgb(120, 255, 160), Math.Max(1f, r / 90f)))
                {
                    g.DrawEllipse(ring, cx - r, cy - r, 2 * r, 2 * r);
                    g.DrawEllipse(ring, cx - r / 2, cy - r / 2, r, r);
                }
                float sweep = (float)(t * 90.0 % 360.0);
                for (int i = 0; i < 12; i++)
                {
                    using (var trail = new SolidBrush(Color.FromArgb(120 - i * 10, 80, 255, 140)))
                        g.FillPie(trail, cx - r, cy - r, 2 * r, 2 * r, sweep - (i + 1) * 3, 3);
                }
                float blipAngle = (float)(t * 0.7);
                float blipX = cx + (float)Math.Cos(blipAngle) * r * 0.6f, blipY = cy + (float)Math.Sin(blipAngle) * r * 0.6f;
                float blipR = Math.Max(2f, r / 20f);
                g.FillEllipse(Brushes.Yellow, blipX - blipR, blipY - blipR, 2 * blipR, 2 * blipR);

                // Corner marker, top left, so a flipped picture shows.
                float m = Math.Max(6f, Math.Min(w, h) / 10f);
                g.FillPolygon(Brushes.Red, new[] { new PointF(0, 0), new PointF(m, 0), new PointF(0, m) });

                // Ticker scrolling along the bottom.
                float fontSize = Math.Max(7f, h / 20f);
                using (var font = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
                using (var band = new SolidBrush(Color.FromArgb(200, 0, 0, 0)))
                {
                    string ticker = "DirectShow stand-in camera 0   " + w + "x" + h + " RGB24"
                        + (_requestedBitsPerPixel > 0 ? " (pin asked for " + _requestedBitsPerPixel + " bpp)" : "") + "   ";
                    SizeF ts = g.MeasureString(ticker, font);
                    float bandTop = h - ts.Height - 4;
                    g.FillRectangle(band, 0, bandTop, w, ts.Height + 4);
                    float offset = (float)(t * w / 6.0 % ts.Width);
                    for (float x = -offset; x < w; x += ts.Width)
                        g.DrawString(ticker, font, Brushes.White, x, bandTop + 2);

                    string clock = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  frame " + frameNumber;
                    SizeF cs = g.MeasureString(clock, font);
                    g.FillRectangle(band, w - cs.Width - 8, 4, cs.Width + 4, cs.Height + 2);
                    g.DrawString(clock, font, Brushes.Lime, w - cs.Width - 6, 5);
                }
            }
        }
    }
}
