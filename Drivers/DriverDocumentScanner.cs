using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Forms;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// SYSTEM:<br />
    /// DirectShow camera used as a document scanner<br />
    /// <br />
    /// OVERVIEW:<br />
    /// SCANDOCUMENT: the user scans the document's pages with the camera (frmDocumentScannerCapture,
    /// where each page can be edited or deleted), reviews the document (frmDocumentScannerReviewUpload,
    /// which allows the upload only within the size bounds; its Cancel goes back to the pages), and the
    /// file is made in the asked type and posted to the upload address. The document is the pages one
    /// under the other, in grey when black and white is asked: as an image file of that type, or for
    /// application/pdf a one-page PDF holding it as JPEG. Each request ends in exactly one of
    /// DocumentScanned (with the POS's id), DocumentScanCancelled or DocumentScanError.
    /// </summary>
    public class DriverDocumentScanner : DocumentScanner, IDriver
    {
        private const string MIME_PDF = "application/pdf";

        public override event DocumentScannedHandler OnDocumentScanned;
        public override event DocumentScanCancelledHandler OnDocumentScanCancelled;
        public override event DocumentScanErrorHandler OnDocumentScanError;

        public void DeviceInitialize()
        {
        }

        public void DeviceTerminate()
        {
        }

        public override string ToFriendlyName()
        {
            return "Document Scanner";
        }

        public override string GetDeviceDetails()
        {
            return "DirectShow " + VideoDeviceNumber.ToString();
        }

        /// <summary>
        /// Runs on the UI thread: the forms are modal, and the upload is awaited there, so the
        /// events are raised on the UI thread. The options have no use here.
        /// </summary>
        public override async void ScanDocument(string uniqueScanId, string uploadUrl, string fileName, string mimeType, bool blackAndWhite, long minSizeBytes, long maxSizeBytes, string options)
        {
            try
            {
                // The type is checked first, so the user does not scan a document that cannot be made.
                var contentType = new MediaTypeHeaderValue(mimeType.Trim());
                ImageCodecInfo encoder = FindEncoder(contentType.MediaType);

                byte[] file = null;
                using (var capture = new frmDocumentScannerCapture(VideoDeviceNumber, new Size(ResolutionWidth, ResolutionHeight), VideoBitsPerPixel))
                {
                    while (file == null)
                    {
                        if (capture.ShowDialog() != DialogResult.OK)
                        {
                            OnDocumentScanCancelled?.Invoke(this, new DocumentScanCancelledEventArgs(this));
                            return;
                        }

                        using (Bitmap document = Compose(capture.GetPages(), blackAndWhite))
                        using (var review = new frmDocumentScannerReviewUpload())
                        {
                            review.Text = "Review Document - " + fileName;
                            review.TopMost = true;
                            review.SetBitmap(document, minSizeBytes, maxSizeBytes);
                            if (review.ShowDialog() == DialogResult.OK)
                                file = encoder == null ? MakePdf(document) : Encode(document, encoder);
                        }
                    }
                }

                if (file.Length < minSizeBytes || file.Length > maxSizeBytes)
                    throw new InvalidOperationException("The document is " + SharedUtilities.FormatKb(file.Length) + ", outside the allowed " + SharedUtilities.FormatKb(minSizeBytes) + " - " + SharedUtilities.FormatKb(maxSizeBytes) + ".");

                await UploadAsync(uploadUrl, fileName, contentType, file);

                OnDocumentScanned?.Invoke(this, new DocumentScannedEventArgs(this, uniqueScanId));
            }
            catch (Exception ex)
            {
                SharedUtilities.AddToLogFile(ex);
                OnDocumentScanError?.Invoke(this, new DocumentScanErrorEventArgs(this, ex.Message));
            }
        }

        /// <summary>
        /// Null for a PDF; otherwise the image encoder for the type, or NotSupportedException.
        /// </summary>
        private static ImageCodecInfo FindEncoder(string mediaType)
        {
            if (string.Equals(mediaType, MIME_PDF, StringComparison.OrdinalIgnoreCase))
                return null;

            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => string.Equals(codec.MimeType, mediaType, StringComparison.OrdinalIgnoreCase))
                ?? throw new NotSupportedException("A document of type '" + mediaType + "' cannot be made; the types are " + MIME_PDF + ", " + string.Join(", ", ImageCodecInfo.GetImageEncoders().Select(codec => codec.MimeType)) + ".");
        }

        /// <summary>
        /// The pages one under the other, each centred on a white background as wide as the widest.
        /// </summary>
        private static Bitmap Compose(IList<Image> pages, bool blackAndWhite)
        {
            int width = pages.Max(page => page.Width);
            int height = pages.Sum(page => page.Height);
            var document = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(document))
            {
                g.Clear(Color.White);
                int top = 0;
                foreach (Image page in pages)
                {
                    g.DrawImage(page, new Rectangle((width - page.Width) / 2, top, page.Width, page.Height));
                    top += page.Height;
                }
            }

            if (blackAndWhite)
                ToGrey(document);
            return document;
        }

        /// <summary>Replaces each pixel by its luminance (ITU-R BT.601 weights).</summary>
        private static void ToGrey(Bitmap bitmap)
        {
            var area = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bits = bitmap.LockBits(area, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[bitmap.Width * 4];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    IntPtr line = IntPtr.Add(bits.Scan0, y * bits.Stride);
                    Marshal.Copy(line, row, 0, row.Length);
                    for (int x = 0; x < row.Length; x += 4)
                    {
                        byte grey = (byte)((row[x] * 114 + row[x + 1] * 587 + row[x + 2] * 299 + 500) / 1000);
                        row[x] = row[x + 1] = row[x + 2] = grey;
                    }
                    Marshal.Copy(row, 0, line, row.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
        }

        private static byte[] Encode(Image document, ImageCodecInfo encoder)
        {
            using (var stream = new MemoryStream())
            {
                document.Save(stream, encoder, null);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A one-page PDF whose page is the document at one point a pixel, the picture embedded as
        /// its JPEG (DCTDecode), the encoding the review form measured.
        /// </summary>
        private static byte[] MakePdf(Image document)
        {
            byte[] jpeg = DriverUtilities.ImageToBytes(document);
            int w = document.Width, h = document.Height;
            string drawing = string.Format(CultureInfo.InvariantCulture, "q {0} 0 0 {1} 0 0 cm /Im1 Do Q", w, h);
            var objects = new List<byte[]>
            {
                Ascii("<< /Type /Catalog /Pages 2 0 R >>"),
                Ascii("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
                Ascii(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /XObject << /Im1 5 0 R >> >> /Contents 4 0 R >>", w, h)),
                Stream("<< /Length " + drawing.Length + " >>", Ascii(drawing)),
                Stream(string.Format(CultureInfo.InvariantCulture, "<< /Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {2} >>", w, h, jpeg.Length), jpeg),
            };

            using (var pdf = new MemoryStream())
            {
                Write(pdf, Ascii("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n"));
                var offsets = new List<long>();
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(pdf.Position);
                    Write(pdf, Ascii((i + 1) + " 0 obj\n"));
                    Write(pdf, objects[i]);
                    Write(pdf, Ascii("\nendobj\n"));
                }

                long xref = pdf.Position;
                var table = new StringBuilder();
                table.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                    table.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                table.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                Write(pdf, Ascii(table.ToString()));
                return pdf.ToArray();
            }
        }

        private static byte[] Stream(string dictionary, byte[] data)
        {
            return Ascii(dictionary + "\nstream\n").Concat(data).Concat(Ascii("\nendstream")).ToArray();
        }

        // Latin-1, so the binary-marker comment keeps its four high bytes.
        private static byte[] Ascii(string text)
        {
            return Encoding.GetEncoding("iso-8859-1").GetBytes(text);
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Posts the file as multipart/form-data (part "file", with the file name and type), with a
        /// progress window meanwhile; a status other than success is an error.
        /// </summary>
        private static async Task UploadAsync(string uploadUrl, string fileName, MediaTypeHeaderValue contentType, byte[] file)
        {
            var progress = new frmProgress();
            progress.MainText = Strings.VFW_PROGRESS_MAIN;
            progress.SubText = "Uploading " + fileName + " (" + SharedUtilities.FormatKb(file.Length) + ")";
            progress.Show();
            try
            {
                using (var client = new HttpClient())
                using (var content = new MultipartFormDataContent())
                {
                    var part = new ByteArrayContent(file);
                    part.Headers.ContentType = contentType;
                    content.Add(part, "file", fileName);

                    using (HttpResponseMessage response = await client.PostAsync(uploadUrl, content))
                    {
                        if (!response.IsSuccessStatusCode)
                            throw new HttpRequestException("The upload to " + uploadUrl + " was refused: " + (int)response.StatusCode + " " + response.ReasonPhrase + ".");
                    }
                }
            }
            finally
            {
                progress.Hide();
                progress.Dispose();
            }
        }
    }
}
