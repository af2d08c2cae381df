using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.TorradorDevice;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// PRINTRECEIPT, OPENDRAWER (daisy-chained), PRINTRECEIPTIMAGE, PRINTCARD and PRINTSTICKYLABELS from
/// the POS, through DeviceManagerProgram to the drivers the devices file makes, to CUPS printers whose
/// jobs are read back.
/// </summary>
public class PrintingTests : IClassFixture<PrinterQueues>, IDisposable
{
    private readonly PrinterQueues _printers;
    private readonly List<string> _made = new();

    public PrintingTests(PrinterQueues printers)
    {
        _printers = printers;
    }

    /// <summary>
    /// Removes everything Made handed out; a path never created is passed to File.Delete, which
    /// does not throw for a missing file.
    /// </summary>
    public void Dispose()
    {
        foreach (var path in _made)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            else
            {
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// The program as it runs: the devices file's drivers, started as Program starts them (a device
    /// that fails is noted and left), and a DeviceManagerProgram on a WinForms thread dispatching
    /// the POS's messages to them.
    /// </summary>
    private sealed class Till : IDisposable
    {
        private readonly UiThread _ui = new();
        private DeviceManagerProgram? _program;

        private Till(string devicesXml)
        {
            Devices = ConfigurationController.GetConfiguredDevices(devicesXml, true, null!);
            foreach (var device in Devices)
            {
                // Subscribed before DeviceInitialize so notices raised while starting are kept
                // too.
                if (device is ISupportsNotifyMessage notifying)
                {
                    notifying.OnNotifyMessage += (s, e) => Notices.Enqueue(e.Message);
                }

                try
                {
                    (device as IDriver)?.DeviceInitialize();
                }
                catch (Exception ex)
                {
                    // Keyed by device id, so each failing device appears once and the rest still
                    // start.
                    StartFailures[device.DeviceId] = ex.Message;
                }
            }
        }

        public DeviceCollection Devices { get; }

        public Dictionary<int, string> StartFailures { get; } = new();

        public ConcurrentQueue<string> Notices { get; } = new();

        public static async Task<Till> StartAsync(string devicesXml)
        {
            var till = new Till(devicesXml);
            var store = new TorradorDeviceConfigurationService();
            // Each till gets its own configuration file path.
            store.Initialize(Path.GetTempFileName() + ".json");
            var service = new TorradorDeviceService(store, "http://127.0.0.1:9/", Path.GetTempFileName());
            till._program = await till._ui.RunAsync(() =>
            {
                var control = new Control();
                // Reading Handle creates the control's window on the UI thread, so work marshalled
                // through the control runs there.
                _ = control.Handle;
                return new DeviceManagerProgram(till.Devices, control, service, false);
            });
            return till;
        }

        public Task SendAsync(int deviceId, string subject, string? parameter = null, string? value = null)
        {
            var message = new Message(deviceId, subject);
            if (parameter != null)
            {
                message.AddParameter(parameter, value!);
            }
            // The handler is called directly, as on a message from the POS.
            return _program!.Communicator_MessageReceivedAsync(this, message);
        }

        public void Dispose() => _ui.Dispose();
    }

    /// <summary>
    /// Strings go as ASCII, byte arrays as they are, numbers as one byte each: Bytes(27, "AB", 0)
    /// is 27, 65, 66, 0; a number over 255 throws.
    /// </summary>
    private static byte[] Bytes(params object[] parts) =>
        parts.SelectMany(p => p is string s ? Encoding.ASCII.GetBytes(s) : p is byte[] b ? b : new[] { Convert.ToByte(p) }).ToArray();

    /// <summary>
    /// The path is noted for Dispose whether or not anything is ever written to it.
    /// </summary>
    private string Made(string prefix, string extension = "")
    {
        var path = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + extension);
        _made.Add(path);
        return path;
    }

    private string SaveJob(byte[] job, string extension)
    {
        var path = Made("printed-", extension);
        File.WriteAllBytes(path, job);
        return path;
    }

    [Fact]
    public async Task Receipt_goes_to_the_printer_with_its_codes_and_the_daisy_chained_drawer_pulses_through_it()
    {
        var receipt = _printers["Receipt"];
        using var till = await Till.StartAsync(
            "<Devices>" +
            $"<ReceiptPrinter Id='1' Driver='WindowsDriver'><WindowsDriver>{receipt.Name}</WindowsDriver>" +
            "<NewLineCode>13,10</NewLineCode><TillDrawerCode>27,112,0,25,250</TillDrawerCode><CurrencySymbolCode>156</CurrencySymbolCode>" +
            "<ReceiptCutCode>29,86,66,0</ReceiptCutCode><ReceiptWeightBoldCode>27,69,1</ReceiptWeightBoldCode><ReceiptWeightNormalCode>27,69,0</ReceiptWeightNormalCode>" +
            "<ReceiptPrintCentreCode>27,97,1</ReceiptPrintCentreCode><ReceiptPrintLeftCode>27,97,0</ReceiptPrintLeftCode>" +
            "<BarcodeCode>29,107,4</BarcodeCode><BarcodeEndCode>0</BarcodeEndCode><CodePage>850</CodePage><QRCodeType>epson</QRCodeType></ReceiptPrinter>" +
            "<TillDrawer Id='2' ParentId='1' Driver='DaisyChainedTillDrawer'/>" +
            $"<ReceiptPrinter Id='3' Driver='WindowsDriver'><WindowsDriver>{receipt.Name}</WindowsDriver><UseWindowsDriver>true</UseWindowsDriver>" +
            "<CurrencySymbolCode>163,0</CurrencySymbolCode><ReceiptCutCode>29,86,66,0</ReceiptCutCode></ReceiptPrinter>" +
            "</Devices>");
        Assert.Empty(till.StartFailures);
        // The string is verbatim, so each \n is a backslash and an n, which the driver turns into
        // the NewLineCode.
        const string text = @"<PrintCentre><WeightBold>Torrador Leisure</WeightBold></PrintCentre>\nCafé latte 1 x <CurrencySymbol>2.50\n<Barcode>M100</Barcode>\n<QRCode>M100</QRCode><Cut>";

        await till.SendAsync(1, "PRINTRECEIPT", "RECEIPTTEXT", text);
        // é goes out as 0x82 under CodePage 850 and the currency symbol as 156 from
        // CurrencySymbolCode; the job ends with ReceiptCutCode.
        Assert.Equal(
            Bytes(27, 64, 27, 97, 1, 27, 69, 1, "Torrador Leisure", 27, 69, 0, 27, 97, 0, 13, 10,
                "Caf", 0x82, " latte 1 x ", 156, "2.50", 13, 10,
                29, 107, 4, "M100", 0, 13, 10,
                29, 40, 107, 4, 0, 49, 65, 50, 0, 29, 40, 107, 3, 0, 49, 67, 6, 29, 40, 107, 3, 0, 49, 69, 48,
                29, 40, 107, 7, 0, 49, 80, 48, "M100", 29, 40, 107, 3, 0, 49, 81, 48,
                29, 86, 66, 0),
            await receipt.Jobs.TakeAsync());

        // The drawer has ParentId 1, so its TillDrawerCode arrives as a job on printer 1's queue.
        await till.SendAsync(2, "OPENDRAWER");
        Assert.Equal(Bytes(27, 112, 0, 25, 250), await receipt.Jobs.TakeAsync());

        // Through the Windows driver the same text is drawn: a page whose text reads back, no codes.
        await till.SendAsync(3, "PRINTRECEIPT", "RECEIPTTEXT", text);
        var page = SaveJob(await receipt.Jobs.TakeAsync(), ".ps");
        var (_, drawn) = PrinterQueues.Run("gs", $"-q -dSAFER -dBATCH -dNOPAUSE -sDEVICE=txtwrite -sOutputFile=- \"{page}\"");
        // Only the drawn text comes back, with the currency symbol read as £; no printer codes
        // show.
        Assert.Equal(new[] { "Torrador Leisure", "Café latte 1 x £2.50", "M100" }, drawn.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        Assert.Empty(till.Notices);
    }

    [Fact]
    public async Task Receipt_image_is_printed_on_the_page()
    {
        var printer = _printers["ReceiptImage"];
        using var till = await Till.StartAsync($"<Devices><ReceiptImagePrinter Id='4' Driver='ReceiptImagePrinter'><WinRDriver>{printer.Name}</WinRDriver></ReceiptImagePrinter></Devices>");
        Assert.Empty(till.StartFailures);
        string image;
        using (var bitmap = new Bitmap(300, 120))
        using (var stream = new MemoryStream())
        {
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.FillRectangle(Brushes.Red, 0, 0, 150, 120);
                graphics.FillRectangle(Brushes.Blue, 150, 0, 150, 120);
            }
            bitmap.Save(stream, ImageFormat.Png);
            image = Convert.ToBase64String(stream.ToArray());
        }

        await till.SendAsync(4, "PRINTRECEIPTIMAGE", "RECEIPTIMAGEDATA", image);

        // At 100 dpi a 96 dpi image 300 pixels wide is 312 pixels wide, from the page's top left.
        var page = SaveJob(await printer.Jobs.TakeAsync(), ".ps");
        var png = Made("printed-", ".png");
        PrinterQueues.Run("gs", $"-q -dSAFER -dBATCH -dNOPAUSE -sDEVICE=png16m -r100 -sOutputFile=\"{png}\" \"{page}\"");
        using var rendered = new Bitmap(png);
        // The image covers x 0 to 312 and y 0 to 125 (120 × 100 / 96); red fills x below about
        // 156, so 75 is red, 235 blue, and x 330 or y 140 lie outside.
        Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), rendered.GetPixel(75, 60).ToArgb());
        Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), rendered.GetPixel(235, 60).ToArgb());
        Assert.Equal(Color.White.ToArgb(), rendered.GetPixel(330, 60).ToArgb());
        Assert.Equal(Color.White.ToArgb(), rendered.GetPixel(75, 140).ToArgb());
    }

    [Fact]
    public async Task Member_card_is_filled_from_the_template_and_printed_as_a_PDF()
    {
        var printer = _printers["Card"];
        var template = CardTemplate();
        using var till = await Till.StartAsync($"<Devices><CardPrinter Id='5' Driver='ImagePrinter'><WinDriver>{printer.Name}</WinDriver><TemplateFile>{template}</TemplateFile></CardPrinter></Devices>");
        Assert.Empty(till.StartFailures);
        string photo;
        using (var bitmap = new Bitmap(60, 80))
        using (var stream = new MemoryStream())
        {
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Green);
            }
            bitmap.Save(stream, ImageFormat.Jpeg);
            photo = Convert.ToBase64String(stream.ToArray());
        }

        var temp = Path.GetTempPath();
        string[] TempFiles() => Directory.GetFiles(temp, "tmp*.tmp").Concat(Directory.GetFiles(temp, "*.tmp.pdf")).ToArray();
        // Taken before printing, so only files this print leaves are counted.
        var kept = TempFiles();
        await till.SendAsync(5, "PRINTCARD", "CARDDATA", $"<member title=\"Mrs\" firstname=\"Jane\" lastname=\"Smith\" memberno=\"M000123\" barcode=\"0123456789\" photo=\"{photo}\" />");

        var job = await printer.Jobs.TakeAsync();
        Assert.Equal("%PDF-", Encoding.ASCII.GetString(job, 0, 5));
        var pdf = SaveJob(job, ".pdf");
        var (_, text) = PrinterQueues.Run("pdftotext", $"\"{pdf}\" -");
        // The fields come back in the template's paragraph order.
        Assert.Equal(new[] { "Mrs", "Jane", "Smith", "M000123", "0123456789" }, text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        var (_, images) = PrinterQueues.Run("pdfimages", $"-list \"{pdf}\"");
        // The photo is embedded at its own 60 by 80 pixels.
        Assert.Contains(images.Split('\n'), l => l.Contains(" 60    80 "));
        Assert.Empty(till.Notices);
        // The print's temporary files (an empty one and the PDF beside it) are deleted.
        await Waiting.UntilAsync(() => !TempFiles().Except(kept).Any());

        // Card data without a photo attribute is reported, and the card still prints, without a photo.
        await till.SendAsync(5, "PRINTCARD", "CARDDATA", "<member title=\"Mr\" firstname=\"John\" lastname=\"Doe\" memberno=\"M000124\" barcode=\"0123456790\" />");
        job = await printer.Jobs.TakeAsync();
        (_, text) = PrinterQueues.Run("pdftotext", $"\"{SaveJob(job, ".pdf")}\" -");
        Assert.Equal(new[] { "Mr", "John", "Doe", "M000124", "0123456790" }, text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        // Exactly one notice: the parse error, while the card still prints.
        Assert.StartsWith("Error parsing card data xml.", Assert.Single(till.Notices));
    }

    /// <summary>
    /// A .docx with a Member_* bookmark per paragraph, each holding its name until filled; the
    /// photo's bookmark is empty.
    /// </summary>
    private string CardTemplate()
    {
        var path = Made("card-", ".docx");
        using var document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var body = new W.Body();
        var id = 0;
        foreach (var field in new[] { "Member_Photo", "Member_Title", "Member_FirstName", "Member_LastName", "Member_MemberNo", "Member_Barcode" })
        {
            // Each bookmark's start and end share one id, unique in the document.
            var bookmark = (id++).ToString();
            var paragraph = new W.Paragraph(new W.BookmarkStart { Name = field, Id = bookmark });
            // The photo's bookmark stays empty, so its text does not show in the printed card.
            if (field != "Member_Photo")
            {
                paragraph.Append(new W.Run(new W.Text(field)));
            }
            paragraph.Append(new W.BookmarkEnd { Id = bookmark });
            body.Append(paragraph);
        }
        document.AddMainDocumentPart().Document = new W.Document(body);
        return path;
    }

    [Fact]
    public async Task Sticky_labels_are_written_into_the_watched_folder()
    {
        var folder = Directory.CreateDirectory(Made("labels-")).FullName;
        using var till = await Till.StartAsync($"<Devices><BarTender Id='6' Driver='BarTender'><Directory>{folder}</Directory></BarTender></Devices>");
        // Lines end in CRLF, and the file must hold them exactly as sent.
        const string labels = "inventoryname,startdate,starttime,duration\r\nSwim,14-Dec-2026,10:00AM,60";

        await till.SendAsync(6, "PRINTSTICKYLABELS", "STICKYLABELSTEXT", labels);

        // The file is already there when SendAsync returns.
        var file = Assert.Single(Directory.GetFiles(folder));
        // Print_ followed by a 36-character hyphenated GUID.
        Assert.Matches("^Print_[0-9a-f-]{36}\\.txt$", Path.GetFileName(file));
        Assert.Equal(labels, File.ReadAllText(file));
    }

    [Fact]
    public async Task Printers_that_do_not_exist_are_refused_at_start_and_reported_when_printing()
    {
        // This folder is never created.
        var missingFolder = Path.Combine(Path.GetTempPath(), "no-such-folder-" + Guid.NewGuid().ToString("N"));
        using var till = await Till.StartAsync(
            "<Devices>" +
            "<ReceiptPrinter Id='1' Driver='WindowsDriver'><WindowsDriver>NoSuchPrinter</WindowsDriver></ReceiptPrinter>" +
            "<ReceiptPrinter Id='2' Driver='WindowsDriver'><WindowsDriver>NoSuchPrinter</WindowsDriver><UseWindowsDriver>true</UseWindowsDriver></ReceiptPrinter>" +
            "<ReceiptImagePrinter Id='3' Driver='ReceiptImagePrinter'><WinRDriver>NoSuchPrinter</WinRDriver></ReceiptImagePrinter>" +
            $"<CardPrinter Id='4' Driver='ImagePrinter'><WinDriver>NoSuchPrinter</WinDriver><TemplateFile>{CardTemplate()}</TemplateFile></CardPrinter>" +
            $"<BarTender Id='5' Driver='BarTender'><Directory>{missingFolder}</Directory></BarTender>" +
            "</Devices>");

        // All five devices fail at start.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, till.StartFailures.Keys.OrderBy(k => k));
        Assert.All(new[] { 1, 2, 3, 4 }, id => Assert.Equal("There are no printers installed named \"NoSuchPrinter", till.StartFailures[id]));
        Assert.Equal($"Directory '{missingFolder}' does not exist.", till.StartFailures[5]);

        // A device that failed at start still takes the message and reports the failure as a
        // notice.
        await till.SendAsync(1, "PRINTRECEIPT", "RECEIPTTEXT", @"Total 5.00\n<Cut>");
        Assert.Contains("does not exist", await till.Notices.TakeAsync());
        await till.SendAsync(2, "PRINTRECEIPT", "RECEIPTTEXT", @"Total 5.00\n<Cut>");
        Assert.StartsWith("Error printing to 'NoSuchPrinter'", await till.Notices.TakeAsync());
        await till.SendAsync(3, "PRINTRECEIPTIMAGE", "RECEIPTIMAGEDATA", Convert.ToBase64String(Encoding.ASCII.GetBytes("not an image")));
        Assert.StartsWith("Error printing to 'NoSuchPrinter'", await till.Notices.TakeAsync());
        await till.SendAsync(5, "PRINTSTICKYLABELS", "STICKYLABELSTEXT", "a,b");
        Assert.Equal("Printing is disabled", await till.Notices.TakeAsync());
        // Printing is refused without creating the missing folder.
        Assert.False(Directory.Exists(missingFolder));
    }
}
