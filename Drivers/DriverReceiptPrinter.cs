using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Prints receipt text on the printer named by WindowsDriver. The text marks its layout with tags
    /// named after the code settings, as the Global Payments receipts do with WeightBold:
    /// <c>\n</c> (typed as two characters) starts a new line; <c>&lt;WeightBold&gt;</c> …
    /// <c>&lt;/WeightBold&gt;</c> (or <c>&lt;WeightNormal&gt;</c>); <c>&lt;PrintCentre&gt;</c> …
    /// <c>&lt;/PrintCentre&gt;</c> (or <c>&lt;PrintLeft&gt;</c>); <c>&lt;Cut&gt;</c>;
    /// <c>&lt;TillDrawer&gt;</c>; <c>&lt;CurrencySymbol&gt;</c>; <c>&lt;Barcode&gt;data&lt;/Barcode&gt;</c>
    /// and <c>&lt;QRCode&gt;data&lt;/QRCode&gt;</c>. Any other text prints as it is.
    /// By default the printer's own codes go with the text straight to the printer (raw, through the
    /// spooler), the text in the CodePage's encoding (Latin-1 when none is set). With UseWindowsDriver
    /// the text is drawn on the page through the printer's driver instead, bold and centred as marked,
    /// from MarginLeft and MarginTop (hundredths of an inch); cut and drawer codes are then left to the
    /// driver. Text that is just the drawer code is sent as that code. A printing failure is reported
    /// to the user, not thrown.
    /// </summary>
    public class DriverReceiptPrinter : ReceiptPrinter, IDriver, IDriverTestable, ISupportsNotifyMessage
    {
        private const string NEW_LINE = "\\n";
        private const string DocumentName = "Receipt";

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private static readonly Regex Markup = new Regex(
            @"\\n|<(?<block>Barcode|QRCode)>(?<data>.*?)</\k<block>>|<(?<end>/?)(?<tag>WeightBold|WeightNormal|PrintCentre|PrintLeft|Cut|TillDrawer|CurrencySymbol)>",
            RegexOptions.Singleline);

        public event NotifyUserMessageHandler OnNotifyMessage;

        #region IDriver

        /// <summary>
        /// Initialisation fails when no printer of that name is installed.
        /// </summary>
        public void DeviceInitialize()
        {
            if (!DriverUtilities.DoesPrinterExist(WindowsDriver))
                throw new DriverInitialisationFailure(Strings.ERROR_PRINTER_NOTEXISTS.Format(WindowsDriver));
        }

        public void DeviceTerminate()
        {
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_RECEIPTPRINTER;
        }

        public override string GetDeviceDetails()
        {
            return Strings.DETAILS_RECEIPTPRINTER;
        }

        #endregion

        #region IDriverTestable

        public void DeviceTest()
        {
            // The blank lines feed the test text past the cutter.
            PrintText(Strings.DRIVER_PRINTER_TESTTEXT + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + "<Cut>");
        }

        #endregion

        #region ISupportsReceiptPrinting

        public override void PrintText(string text)
        {
            try
            {
                // The drawer code on its own (the daisy-chained till drawer's) is a printer code, not
                // text: it goes to the printer as it is, also when the printer is used through its
                // Windows driver.
                if (TillDrawerCode.ContainsData() && text == TillDrawerCodeAscii)
                    RawPrinterHelper.SendBytesToPrinter(WindowsDriver, Latin1.GetBytes(text), DocumentName);
                else if (UseWindowsDriver)
                    PrintThroughDriver(text);
                else
                    RawPrinterHelper.SendBytesToPrinter(WindowsDriver, ToPrinterCodes(text), DocumentName);
            }
            catch (Exception ex)
            {
                OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs(Strings.FRIENDLYNAME_RECEIPTPRINTER, $"Error printing to '{WindowsDriver}'. Details: {ex.Message}"));
            }
        }

        #endregion

        #region Raw printing

        /// <summary>
        /// The bytes for the printer: its initialise code, then the text with each tag turned into
        /// the configured code. A QR code needs QRCodeType Epson or Star, else it is left out.
        /// </summary>
        private byte[] ToPrinterCodes(string text)
        {
            var encoding = CodePage > 0 ? Encoding.GetEncoding(CodePage) : Latin1;
            var output = new List<byte>();
            void Codes(string codes) => output.AddRange(Latin1.GetBytes(codes));
            void Text(string part) => output.AddRange(encoding.GetBytes(part));

            Codes(PrinterInitialize);
            var at = 0;
            foreach (Match match in Markup.Matches(text))
            {
                Text(text.Substring(at, match.Index - at));
                at = match.Index + match.Length;
                var data = match.Groups["data"].Value;

                switch (TagOf(match))
                {
                    case NEW_LINE:
                        Codes(NewLine);
                        break;
                    case "WeightBold":
                        Codes(Code(ReceiptWeightBoldCode));
                        break;
                    case "/WeightBold":
                    case "WeightNormal":
                        Codes(Code(ReceiptWeightNormalCode));
                        break;
                    case "PrintCentre":
                        Codes(Code(ReceiptPrintCentreCode));
                        break;
                    case "/PrintCentre":
                    case "PrintLeft":
                        Codes(Code(ReceiptPrintLeftCode));
                        break;
                    case "Cut":
                        Codes(Code(ReceiptCutCode));
                        break;
                    case "TillDrawer":
                        Codes(Code(TillDrawerCode));
                        break;
                    case "CurrencySymbol":
                        Codes(Code(CurrencySymbolCode));
                        break;
                    case "Barcode":
                        Codes(Code(BarcodeCode));
                        Text(data);
                        Codes(Code(BarcodeEndCode));
                        break;
                    case "QRCode":
                        if (PrintQRCode)
                            output.AddRange(QRCodeCommands(encoding.GetBytes(data)));
                        break;
                }
            }

            Text(text.Substring(at));
            return output.ToArray();
        }

        /// <summary>
        /// The commands that store and print a QR code (model 2, error correction L, 6-dot modules):
        /// ESC/POS "GS ( k" for Epson, "ESC GS y" for Star.
        /// </summary>
        private IEnumerable<byte> QRCodeCommands(byte[] data)
        {
            var commands = new List<byte>();
            if (QRCodeType == "Epson")
            {
                var length = data.Length + 3;
                commands.AddRange(new byte[] { 29, 40, 107, 4, 0, 49, 65, 50, 0 });
                commands.AddRange(new byte[] { 29, 40, 107, 3, 0, 49, 67, 6 });
                commands.AddRange(new byte[] { 29, 40, 107, 3, 0, 49, 69, 48 });
                commands.AddRange(new byte[] { 29, 40, 107, (byte)(length % 256), (byte)(length / 256), 49, 80, 48 });
                commands.AddRange(data);
                commands.AddRange(new byte[] { 29, 40, 107, 3, 0, 49, 81, 48 });
            }
            else
            {
                commands.AddRange(new byte[] { 27, 29, 121, 83, 48, 2 });
                commands.AddRange(new byte[] { 27, 29, 121, 83, 49, 0 });
                commands.AddRange(new byte[] { 27, 29, 121, 83, 50, 6 });
                commands.AddRange(new byte[] { 27, 29, 121, 68, 49, 0, (byte)(data.Length % 256), (byte)(data.Length / 256) });
                commands.AddRange(data);
                commands.AddRange(new byte[] { 27, 29, 121, 80 });
            }

            return commands;
        }

        /// <summary>
        /// The new-line code as a list ("13,10") or as typed ("\r\n"); a line feed when none is set.
        /// </summary>
        private string NewLine
        {
            get
            {
                if (string.IsNullOrEmpty(NewLineCode))
                    return "\n";

                try
                {
                    return NewLineCodeAscii;
                }
                catch (FormatException)
                {
                    return NewLineCode;
                }
            }
        }

        /// <summary>
        /// A code list as characters; nothing when the code is not set.
        /// </summary>
        private string Code(string codeList)
        {
            return codeList.ContainsData() ? StringFromAsciiList(codeList) : string.Empty;
        }

        private static string TagOf(Match match)
        {
            if (match.Groups["block"].Success)
                return match.Groups["block"].Value;
            if (match.Groups["tag"].Success)
                return match.Groups["end"].Value + match.Groups["tag"].Value;
            return NEW_LINE;
        }

        #endregion

        #region Printing through the Windows driver

        private class ReceiptLine
        {
            public bool Centre;
            public readonly List<(string Text, bool Bold)> Runs = new List<(string Text, bool Bold)>();
        }

        private void PrintThroughDriver(string text)
        {
            var lines = ToLines(text);
            using (var document = new PrintDocument())
            {
                document.PrinterSettings.PrinterName = WindowsDriver;
                document.DocumentName = DocumentName;
                var next = 0;
                document.PrintPage += (sender, e) => next = DrawLines(e, lines, next);
                document.Print();
            }
        }

        /// <summary>
        /// The text as lines of plain and bold runs. A line is centred when its first run is; codes
        /// (cut, drawer, QR code) and control characters are not drawn; barcode data and the currency
        /// symbol are drawn with their codes as Unicode lists.
        /// </summary>
        private List<ReceiptLine> ToLines(string text)
        {
            var lines = new List<ReceiptLine> { new ReceiptLine() };
            var bold = false;
            var centre = false;

            void Add(string part)
            {
                var pieces = part.Replace("\r", string.Empty).Split('\n');
                for (var i = 0; i < pieces.Length; i++)
                {
                    if (i > 0)
                        lines.Add(new ReceiptLine());

                    var drawn = new string(pieces[i].Where(c => !char.IsControl(c)).ToArray());
                    if (drawn.Length == 0)
                        continue;

                    var line = lines[lines.Count - 1];
                    if (line.Runs.Count == 0)
                        line.Centre = centre;
                    line.Runs.Add((drawn, bold));
                }
            }

            var at = 0;
            foreach (Match match in Markup.Matches(text))
            {
                Add(text.Substring(at, match.Index - at));
                at = match.Index + match.Length;

                switch (TagOf(match))
                {
                    case NEW_LINE:
                        lines.Add(new ReceiptLine());
                        break;
                    case "WeightBold":
                        bold = true;
                        break;
                    case "/WeightBold":
                    case "WeightNormal":
                        bold = false;
                        break;
                    case "PrintCentre":
                        centre = true;
                        break;
                    case "/PrintCentre":
                    case "PrintLeft":
                        centre = false;
                        break;
                    case "CurrencySymbol":
                        Add(UnicodeCode(CurrencySymbolCode));
                        break;
                    case "Barcode":
                        Add(UnicodeCode(BarcodeCode) + match.Groups["data"].Value + UnicodeCode(BarcodeEndCode));
                        break;
                }
            }

            Add(text.Substring(at));
            return lines;
        }

        private string UnicodeCode(string codeList)
        {
            return codeList.ContainsData() ? StringFromUnicodeList(codeList) : string.Empty;
        }

        /// <summary>
        /// Draws the lines from the given one down the page; returns the first line left for the next
        /// page.
        /// </summary>
        private int DrawLines(PrintPageEventArgs e, List<ReceiptLine> lines, int first)
        {
            using (var regular = new Font(FontFamily.GenericMonospace, 9))
            using (var heavy = new Font(regular, FontStyle.Bold))
            using (var format = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                var lineHeight = heavy.GetHeight(e.Graphics);
                float y = MarginTop;
                var index = first;

                for (; index < lines.Count; index++)
                {
                    if (index > first && y + lineHeight > e.PageBounds.Height)
                        break;

                    var line = lines[index];
                    var widths = line.Runs.Select(r => e.Graphics.MeasureString(r.Text, r.Bold ? heavy : regular, PointF.Empty, format).Width).ToList();
                    float x = MarginLeft;
                    if (line.Centre)
                        x += Math.Max(0, (e.PageBounds.Width - MarginLeft - widths.Sum()) / 2);

                    for (var i = 0; i < line.Runs.Count; i++)
                    {
                        e.Graphics.DrawString(line.Runs[i].Text, line.Runs[i].Bold ? heavy : regular, Brushes.Black, x, y, format);
                        x += widths[i];
                    }

                    y += lineHeight;
                }

                e.HasMorePages = index < lines.Count;
                return index;
            }
        }

        #endregion
    }
}
