using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Prints a receipt sent as an image (any format GDI+ reads) on the printer named by WinRDriver,
    /// through its Windows driver: the image goes at the top left of the page at its own size, scaled
    /// down to fit the page when it is larger. A printing failure is reported to the user, not thrown.
    /// </summary>
    public class DriverReceiptImagePrinter : ReceiptImagePrinter, IDriver, ISupportsNotifyMessage
    {
        private const string DocumentName = "Receipt";

        public event NotifyUserMessageHandler OnNotifyMessage;

        #region IDriver

        /// <summary>
        /// Initialisation fails when no printer of that name is installed.
        /// </summary>
        public void DeviceInitialize()
        {
            if (!DriverUtilities.DoesPrinterExist(WinRDriver))
                throw new DriverInitialisationFailure(Strings.ERROR_PRINTER_NOTEXISTS.Format(WinRDriver));
        }

        public void DeviceTerminate()
        {
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_RECEIPTIMAGEPRINTER;
        }

        public override string GetDeviceDetails()
        {
            return Strings.DETAILS_RECEIPTIMAGEPRINTER;
        }

        #endregion

        #region ISupportsReceiptImagePrinting

        public override void PrintReceiptImage(byte[] img)
        {
            try
            {
                using (var stream = new MemoryStream(img))
                using (var image = Image.FromStream(stream))
                using (var document = new PrintDocument())
                {
                    document.PrinterSettings.PrinterName = WinRDriver;
                    document.DocumentName = DocumentName;
                    document.PrintPage += (sender, e) => DrawImage(e, image);
                    document.Print();
                }
            }
            catch (Exception ex)
            {
                OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs(Strings.FRIENDLYNAME_RECEIPTIMAGEPRINTER, $"Error printing to '{WinRDriver}'. Details: {ex.Message}"));
            }
        }

        #endregion

        private static void DrawImage(PrintPageEventArgs e, Image image)
        {
            // The image's size in the page's hundredths of an inch, from its own resolution.
            var width = image.Width * 100f / (image.HorizontalResolution > 0 ? image.HorizontalResolution : 96f);
            var height = image.Height * 100f / (image.VerticalResolution > 0 ? image.VerticalResolution : 96f);
            var scale = Math.Min(1f, Math.Min(e.PageBounds.Width / width, e.PageBounds.Height / height));

            e.Graphics.DrawImage(image, 0, 0, width * scale, height * scale);
            e.HasMorePages = false;
        }
    }
}
