// Stand-in for the avicap32.dll (Video for Windows) capture window control AVICapture, its driver list
// (capGetDriverDescription) and the Win32 BITMAPINFOHEADER struct, which are Windows-only and cannot be
// had here. It declares only what frmVfw.cs, DriverVfw.cs and BitmapInfo.cs use. There is one capture
// driver, whose frames are generated: a plain colour that changes from frame to frame, at the format
// set by SetVideoFormat. While streaming, a WinForms Timer at the rate set by SetFrameRate draws each frame
// into an unmanaged 24-bit bottom-up DIB buffer, fills an unmanaged VIDEOHDR pointing at it and raises
// OnFrameReveived(capture window handle, VIDEOHDR*), as avicap's frame callback does; the handler turns
// that into a Bitmap with GetBitmapFromUnmanagedPtr, which reads the header and the buffer. The control
// paints the live frame, and keeps showing the last one when streaming stops.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>Win32 BITMAPINFOHEADER (wingdi.h), 40 bytes.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        /// <summary>Positive: rows stored bottom-up; negative: top-down.</summary>
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    /// <summary>Video capture window: streams the selected driver's frames and shows them live.</summary>
    public class AVICapture : UserControl
    {
        /// <summary>Frame callback: the capture window's handle and a pointer to the frame's VIDEOHDR.</summary>
        public delegate void FrameCallbackEvent(IntPtr lwnd, IntPtr lpVHdr);

        /// <summary>Raised on the UI thread for every captured frame while streaming.</summary>
        public event FrameCallbackEvent OnFrameReveived;

        /// <summary>The capture drivers installed (capGetDriverDescription indexes 0 to 9).</summary>
        public class AVICapDrivers
        {
            private readonly AVIDriver[] _drivers;

            internal AVICapDrivers(AVIDriver[] drivers) { _drivers = drivers; }

            public int Count { get { return _drivers.Length; } }

            public AVIDriver this[int index]
            {
                get
                {
                    if (index < 0 || index >= _drivers.Length)
                        throw new ArgumentOutOfRangeException("index", index, "There are " + _drivers.Length + " capture driver(s).");
                    return _drivers[index];
                }
            }
        }

        public static AVICapDrivers GetInstalledDrivers()
        {
            return new AVICapDrivers(new[]
            {
                new AVIDriver
                {
                    DriverIndex = 0,
                    DriverName = "Torrador Test Pattern Capture",
                    DriverDescription = "Version 1.0 (generated frames; stands in for avicap32)",
                },
            });
        }

        // Win32 VIDEOHDR (vfw.h).
        [StructLayout(LayoutKind.Sequential)]
        private struct VIDEOHDR
        {
            public IntPtr lpData;
            public uint dwBufferLength;
            public uint dwBytesUsed;
            public uint dwTimeCaptured;
            public UIntPtr dwUser;
            public uint dwFlags;
            public UIntPtr dwReserved0;
            public UIntPtr dwReserved1;
            public UIntPtr dwReserved2;
            public UIntPtr dwReserved3;
        }

        private const uint VHDR_DONE = 0x1;
        private const uint VHDR_PREPARED = 0x2;
        private const uint VHDR_KEYFRAME = 0x8;
        private const uint BI_RGB = 0;

        private readonly object _sync = new object();
        private readonly System.Windows.Forms.Timer _timer;
        private BITMAPINFOHEADER _format;
        private int _frameRate = 15;
        private bool _streaming;
        private DateTime _startedAt;
        private int _frameNumber;
        private Bitmap _frame;          // the frame as drawn; also what the control paints
        private IntPtr _dib;            // the frame as a bottom-up 24-bit DIB, what VIDEOHDR points at
        private int _dibSize;
        private IntPtr _videoHeader;    // the VIDEOHDR handed to OnFrameReveived
        private byte[] _row;

        public AVICapture()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Black;
            _format = MakeFormat(320, 240);
            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = IntervalFor(_frameRate);
            _timer.Tick += OnTimerTick;
        }

        /// <summary>Index of the driver StartStreaming connects to.</summary>
        public int DriverIndex { get; set; }

        public bool IsStreaming { get { return _streaming; } }

        /// <summary>Sets the frame size (24-bit RGB) and sizes the control to it.</summary>
        public void SetVideoFormat(Size size)
        {
            if (size.Width <= 0 || size.Height <= 0 || size.Width > 8192 || size.Height > 8192)
                throw new AVIException("The capture driver does not support a " + size.Width + "x" + size.Height + " video format.");
            lock (_sync)
            {
                _format = MakeFormat(size.Width, size.Height);
                FreeBuffers();
            }
            Size = size;
            Invalidate();
        }

        /// <summary>Sets the frames delivered per second.</summary>
        public void SetFrameRate(int frameRate)
        {
            if (frameRate <= 0 || frameRate > 1000)
                throw new AVIException("The capture driver does not support " + frameRate + " frames per second.");
            _frameRate = frameRate;
            _timer.Interval = IntervalFor(frameRate);
        }

        public void StartStreaming()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (DriverIndex < 0 || DriverIndex >= GetInstalledDrivers().Count)
                throw new AVIException("Cannot connect to capture driver " + DriverIndex + ": it is not installed.");
            if (_streaming)
                return;
            _startedAt = DateTime.Now;
            _frameNumber = 0;
            _streaming = true;
            _timer.Start();
        }

        public void StopStreaming()
        {
            _streaming = false;
            if (!IsDisposed)
                _timer.Stop();
        }

        /// <summary>
        /// Makes a Bitmap (a copy) of the frame a VIDEOHDR points at, read with the current video
        /// format. Returns null for a null header or a header without data.
        /// </summary>
        public Bitmap GetBitmapFromUnmanagedPtr(IntPtr videoHeader)
        {
            if (videoHeader == IntPtr.Zero)
                return null;
            var header = (VIDEOHDR)Marshal.PtrToStructure(videoHeader, typeof(VIDEOHDR));
            if (header.lpData == IntPtr.Zero)
                return null;

            BITMAPINFOHEADER format;
            lock (_sync)
                format = _format;
            int width = format.biWidth;
            int height = Math.Abs(format.biHeight);
            int stride = DibStride(width, format.biBitCount);
            if (format.biBitCount != 24 || format.biCompression != BI_RGB)
                throw new AVIException("Only 24-bit RGB frames can be converted.");
            if (header.dwBytesUsed < (uint)(stride * height))
                throw new AVIException("The frame holds " + header.dwBytesUsed + " bytes; a " + width + "x" + height + " 24-bit frame needs " + stride * height + ".");

            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                var row = new byte[width * 3];
                bool bottomUp = format.biHeight > 0;
                for (int y = 0; y < height; y++)
                {
                    int source = (bottomUp ? height - 1 - y : y) * stride;
                    Marshal.Copy(IntPtr.Add(header.lpData, source), row, 0, row.Length);
                    Marshal.Copy(row, 0, IntPtr.Add(bits.Scan0, y * bits.Stride), row.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Bitmap frame = _frame;
            if (frame != null)
            {
                e.Graphics.DrawImageUnscaled(frame, 0, 0);
            }
            else
            {
                e.Graphics.Clear(BackColor);
                TextRenderer.DrawText(e.Graphics, "No video", Font, ClientRectangle, Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _streaming = false;
            if (disposing)
            {
                _timer.Stop();
                _timer.Dispose();
            }
            lock (_sync)
            {
                FreeBuffers();
                if (_videoHeader != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_videoHeader);
                    _videoHeader = IntPtr.Zero;
                }
            }
            if (disposing && _frame != null)
            {
                _frame.Dispose();
                _frame = null;
            }
            base.Dispose(disposing);
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            if (!_streaming || IsDisposed)
                return;

            IntPtr videoHeader;
            lock (_sync)
            {
                int width = _format.biWidth, height = Math.Abs(_format.biHeight);
                if (_frame == null || _frame.Width != width || _frame.Height != height)
                {
                    _frame?.Dispose();
                    _frame = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                }
                TimeSpan elapsed = DateTime.Now - _startedAt;
                DrawFrame(_frame, _frameNumber);
                WriteDib(_frame, (uint)elapsed.TotalMilliseconds);
                videoHeader = _videoHeader;
                _frameNumber++;
            }
            Invalidate();

            FrameCallbackEvent handler = OnFrameReveived;
            if (handler != null)
                handler(Handle, videoHeader);
        }

        // Copies the drawn frame into the DIB buffer (rows bottom-up, each padded to 4 bytes) and
        // fills the VIDEOHDR. Called under _sync.
        private void WriteDib(Bitmap frame, uint timeCaptured)
        {
            int width = frame.Width, height = frame.Height;
            int stride = DibStride(width, 24);
            int size = stride * height;
            if (_dib == IntPtr.Zero || _dibSize != size)
            {
                FreeBuffers();
                _dib = Marshal.AllocHGlobal(size);
                _dibSize = size;
            }
            if (_videoHeader == IntPtr.Zero)
                _videoHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VIDEOHDR)));
            if (_row == null || _row.Length != width * 3)
                _row = new byte[width * 3];

            BitmapData bits = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(IntPtr.Add(bits.Scan0, y * bits.Stride), _row, 0, _row.Length);
                    Marshal.Copy(_row, 0, IntPtr.Add(_dib, (height - 1 - y) * stride), _row.Length);
                }
            }
            finally
            {
                frame.UnlockBits(bits);
            }

            var header = new VIDEOHDR
            {
                lpData = _dib,
                dwBufferLength = (uint)size,
                dwBytesUsed = (uint)size,
                dwTimeCaptured = timeCaptured,
                dwFlags = VHDR_DONE | VHDR_PREPARED | VHDR_KEYFRAME,
            };
            Marshal.StructureToPtr(header, _videoHeader, false);
        }

        private void FreeBuffers()
        {
            if (_dib != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_dib);
                _dib = IntPtr.Zero;
                _dibSize = 0;
            }
        }

        private static BITMAPINFOHEADER MakeFormat(int width, int height)
        {
            return new BITMAPINFOHEADER
            {
                biSize = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER)),
                biWidth = width,
                biHeight = height,
                biPlanes = 1,
                biBitCount = 24,
                biCompression = BI_RGB,
                biSizeImage = (uint)(DibStride(width, 24) * height),
            };
        }

        private static int DibStride(int width, int bitCount)
        {
            return ((width * bitCount + 31) / 32) * 4;
        }

        private static int IntervalFor(int frameRate)
        {
            return Math.Max(1, (int)Math.Round(1000.0 / frameRate));
        }

        // The generated picture: one colour, a step further along for each frame.
        private static void DrawFrame(Bitmap frame, int frameNumber)
        {
            using (Graphics g = Graphics.FromImage(frame))
                g.Clear(Color.FromArgb(frameNumber * 8 % 256, 128, 255 - frameNumber * 8 % 256));
        }
    }
}
