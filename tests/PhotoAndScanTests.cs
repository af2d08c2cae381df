using Newtonsoft.Json.Linq;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Drivers.Forms;
using Torrador.DeviceManager.Drivers.Interfaces;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// REQUESTPHOTO on the VFW, DirectShow, WIA and photo-selector cameras and SCANDOCUMENT on the
/// document scanner, sent by a POS peer through the hub to the program, with the forms worked as a
/// user does.
/// </summary>
public class PhotoAndScanTests : IClassFixture<PhotoAndScanRig>
{
    private readonly PhotoAndScanRig _rig;

    public PhotoAndScanTests(PhotoAndScanRig rig)
    {
        _rig = rig;
    }

    /// <summary>
    /// Dimensions(320, 240) gives ("WIDTH", "320") and ("HEIGHT", "240").
    /// </summary>
    private static (string, string)[] Dimensions(int width, int height) => new[] { ("WIDTH", width.ToString()), ("HEIGHT", height.ToString()) };

    [Fact]
    public async Task Vfw_camera_sends_the_viewfinder_picture_at_the_requested_size_and_reports_cancel()
    {
        await _rig.SendAsync(PhotoAndScanRig.Vfw, "REQUESTPHOTO", Dimensions(320, 240));
        var form = await _rig.FormAsync<frmVfw>();
        // Take is clicked only once the view finder shows a frame, so there is a picture to take.
        await Waiting.UntilAsync(() => _rig.Ui.RunAsync(() => PhotoAndScanRig.Find<PictureBox>(form, "pictureBox1").Image != null).Result);
        await _rig.ClickAsync(form, "cmdTakePicture");
        var photo = await _rig.NextAsync("PHOTO", "PHOTOERROR", "PHOTOCANCELLED");
        Assert.Equal(("PHOTO", PhotoAndScanRig.Vfw), (photo.Subject, photo.DeviceId));
        Assert.Equal(new Size(320, 240), PhotoAndScanRig.Picture(photo).Size);

        // The device test shows the live view without Take; its Cancel is reported as any cancel.
        await _rig.Ui.RunAsync(() => ((IDriverTestable)_rig.Devices.GetDeviceById(PhotoAndScanRig.Vfw)).DeviceTest());
        // The first form closed on Take; this is the form the device test opens.
        form = await _rig.FormAsync<frmVfw>();
        Assert.False(await _rig.Ui.RunAsync(() => PhotoAndScanRig.Find<Button>(form, "cmdTakePicture").Visible));
        await _rig.ClickAsync(form, "cmdCancel");
        Assert.Equal("PHOTOCANCELLED", (await _rig.NextAsync("PHOTO", "PHOTOERROR", "PHOTOCANCELLED")).Subject);
    }

    /// <summary>Clicks a button; a message box it shows is closed and its failure reported.</summary>
    private async Task ClickShowingNoMessageAsync(Form form, string button)
    {
        // Not awaited here: a message box shown by the click would keep it from finishing.
        var click = _rig.ClickAsync(form, button);
        Form? box = null;
        // Stops on whichever comes first: the click finishing or a form named MessageBoxForm
        // opening; the assignment inside keeps the box so it can be closed.
        await Waiting.UntilAsync(() => click.IsCompleted || (box = _rig.Ui.RunAsync(() => Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")).Result) != null);
        if (box != null)
        {
            // A message box holds the click open until it closes, so it is closed before the click
            // is awaited.
            await _rig.Ui.RunAsync(() => box.Close());
        }
        await click;
        // Asserted only after the click has finished, so a failing test leaves no click running.
        Assert.Null(box);
    }

    [Fact]
    public async Task Vfw_camera_with_no_one_listening_takes_and_cancels_and_frees_each_frame_it_replaces()
    {
        // Made here rather than taken from the rig, so none of its messages reach a listener.
        var camera = new DriverVfw { FrameRate = 25, ResolutionWidth = 640, ResolutionHeight = 480, ViewFinderWidth = 240, ViewFinderHeight = 300, DisplayViewFinder = true };
        await _rig.Ui.RunAsync(() => camera.RequestPhoto(100, 100));
        var form = await _rig.FormAsync<frmVfw>();
        var viewFinder = PhotoAndScanRig.Find<PictureBox>(form, "pictureBox1");
        Image? first = null;
        // The first frame is kept so its replacement can be seen.
        await Waiting.UntilAsync(() => (first = _rig.Ui.RunAsync(() => viewFinder.Image).Result) != null);
        await Waiting.UntilAsync(() => _rig.Ui.RunAsync(() => viewFinder.Image != first).Result);
        // A disposed GDI+ Image throws ArgumentException on Width, so this shows the replaced
        // frame was freed.
        await _rig.Ui.RunAsync(() => Assert.ThrowsAny<ArgumentException>(() => first!.Width));
        // With no listener, Take must not end in a message box and must close the form.
        await ClickShowingNoMessageAsync(form, "cmdTakePicture");
        Assert.True(form.IsDisposed);

        await _rig.Ui.RunAsync(() => camera.DeviceTest());
        form = await _rig.FormAsync<frmVfw>();
        await _rig.ClickAsync(form, "cmdCancel");
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public async Task DirectShow_camera_sends_the_frame_upright_at_the_requested_size_a_cancel_once_and_a_missing_camera_as_an_error()
    {
        await _rig.SendAsync(PhotoAndScanRig.DirectShow, "REQUESTPHOTO", Dimensions(200, 150));
        var form = await _rig.FormAsync<frmDirectShowCapture>();
        await _rig.ClickAsync(form, "cmdTakePicture");
        var photo = await _rig.NextAsync("PHOTO", "PHOTOERROR", "PHOTOCANCELLED");
        Assert.Equal(("PHOTO", PhotoAndScanRig.DirectShow), (photo.Subject, photo.DeviceId));
        using (var picture = new Bitmap(PhotoAndScanRig.Picture(photo)))
        {
            Assert.Equal(new Size(200, 150), picture.Size);
            // The camera marks its top left corner red: the frame is not flipped on the way.
            var corner = picture.GetPixel(2, 2);
            Assert.True(corner.R > 180 && corner.G < 80 && corner.B < 80, corner.ToString());
        }

        // Cancel, which also closes the form, is reported once.
        await _rig.SendAsync(PhotoAndScanRig.DirectShow, "REQUESTPHOTO", Dimensions(200, 150));
        await _rig.ClickAsync(await _rig.FormAsync<frmDirectShowCapture>(), "cmdCancel");
        Assert.Equal("PHOTOCANCELLED", (await _rig.NextAsync("PHOTO", "PHOTOERROR", "PHOTOCANCELLED")).Subject);
        // NextAsync has already taken the first cancel out of Received, so a cancel still there
        // after half a second would be a second report.
        await Task.Delay(500);
        Assert.DoesNotContain(_rig.Received, m => m.Subject == "PHOTOCANCELLED");

        // Camera 1 does not exist: the error is shown, then sent.
        await _rig.SendAsync(PhotoAndScanRig.MissingCamera, "REQUESTPHOTO", Dimensions(200, 150));
        var box = await _rig.FormAsync<Form>(f => f.GetType().Name == "MessageBoxForm");
        await _rig.Ui.RunAsync(() => box.Close());
        var error = await _rig.NextAsync("PHOTO", "PHOTOERROR", "PHOTOCANCELLED");
        Assert.Equal(("PHOTOERROR", PhotoAndScanRig.MissingCamera), (error.Subject, error.DeviceId));
        // The message names the camera index that was asked for.
        Assert.Contains("no video input device 1", error.GetParameterValueOrNull("ERRORMSG"));
    }

    [Fact]
    public async Task DirectShow_camera_with_no_one_listening_takes_and_cancels()
    {
        var camera = new DriverDirectShow { ResolutionWidth = 640, ResolutionHeight = 480, VideoBitsPerPixel = 24 };
        // RequestPhoto runs until its form closes, so it is awaited only after the click.
        var request = _rig.Ui.RunAsync(() => camera.RequestPhoto(200, 150));
        await ClickShowingNoMessageAsync(await _rig.FormAsync<frmDirectShowCapture>(), "cmdTakePicture");
        await request;

        request = _rig.Ui.RunAsync(() => camera.DeviceTest());
        await ClickShowingNoMessageAsync(await _rig.FormAsync<frmDirectShowCapture>(), "cmdCancel");
        await request;
    }

    [Fact]
    public async Task Wia_camera_starts_here_and_sends_its_photo_resized_or_at_its_own_size_when_no_size_is_asked()
    {
        ((IDriver)_rig.Devices.GetDeviceById(PhotoAndScanRig.Wia)).DeviceInitialize();

        await _rig.SendAsync(PhotoAndScanRig.Wia, "REQUESTPHOTO", Dimensions(300, 200));
        var photo = await _rig.NextAsync("PHOTO", "PHOTOERROR", "PHOTOCANCELLED");
        Assert.Equal(("PHOTO", PhotoAndScanRig.Wia), (photo.Subject, photo.DeviceId));
        Assert.Equal(new Size(300, 200), PhotoAndScanRig.Picture(photo).Size);

        // Zero by zero means no size was asked: the photo keeps the camera's own 800 by 600.
        await _rig.SendAsync(PhotoAndScanRig.Wia, "REQUESTPHOTO", Dimensions(0, 0));
        photo = await _rig.NextAsync("PHOTO", "PHOTOERROR", "PHOTOCANCELLED");
        Assert.Equal("PHOTO", photo.Subject);
        Assert.Equal(new Size(800, 600), PhotoAndScanRig.Picture(photo).Size);
    }

    [Fact]
    public async Task Photo_selector_sends_the_picked_picture_resized_and_reports_an_unreadable_file_and_cancel()
    {
        var picked = Path.Combine(Path.GetTempPath(), "pick-" + Guid.NewGuid().ToString("N") + ".png");
        // The .jpg name holds plain text, so the file looks like a picture by name but cannot be
        // read as one.
        var unreadable = Path.Combine(Path.GetTempPath(), "notes-" + Guid.NewGuid().ToString("N") + ".jpg");
        using (var drawn = new Bitmap(50, 40))
        {
            drawn.Save(picked, System.Drawing.Imaging.ImageFormat.Png);
        }
        File.WriteAllText(unreadable, "not a picture");

        // A null file presses Cancel; any other file is typed in and opened.
        async Task<Message> PickAsync(string? file)
        {
            await _rig.SendAsync(PhotoAndScanRig.Selector, "REQUESTPHOTO", Dimensions(160, 120));
            var dialog = await _rig.FormAsync<Form>(f => f.Text == "Photo Image Selector");
            await _rig.Ui.RunAsync(() =>
            {
                var controls = All(dialog).ToList();
                if (file != null)
                {
                    // The exact ComboBox type with DropDown style picks the editable file name box
                    // and no combo box of a derived type.
                    controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                }
                // Ampersands are removed because they mark mnemonics in button text.
                controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == (file != null ? "Open" : "Cancel")).PerformClick();
            });
            return await _rig.NextAsync("PHOTO", "PHOTOERROR", "PHOTOCANCELLED");
        }

        var photo = await PickAsync(picked);
        Assert.Equal(("PHOTO", PhotoAndScanRig.Selector), (photo.Subject, photo.DeviceId));
        Assert.Equal(new Size(160, 120), PhotoAndScanRig.Picture(photo).Size);

        var error = await PickAsync(unreadable);
        Assert.Equal("PHOTOERROR", error.Subject);
        // The error names the file that could not be read.
        Assert.Contains(Path.GetFileName(unreadable), error.GetParameterValueOrNull("ERRORMSG"));

        Assert.Equal("PHOTOCANCELLED", (await PickAsync(null)).Subject);
    }

    [Fact]
    public async Task Document_scanner_uploads_the_reviewed_pages_as_a_pdf_after_edit_and_delete()
    {
        await ScanAsync("D-1", _rig.Uploads, "application/pdf", "true", 5_000_000);
        var capture = await _rig.FormAsync<frmDocumentScannerCapture>();
        for (var i = 0; i < 3; i++)
        {
            await _rig.ClickAsync(capture, "btnScan");
        }
        // One tile per scanned page, in page order; the list is taken before any delete, so
        // tiles[1] and tiles[2] keep pointing at the second and third pages.
        var tiles = await _rig.Ui.RunAsync(() => PhotoAndScanRig.Find<FlowLayoutPanel>(capture, "pnlPages").Controls.OfType<ScannedImageControl>().ToList());

        // The third page is turned a quarter right in the editor, the second is deleted.
        var editing = _rig.ClickAsync(tiles[2], "btnEdit");
        var editor = await _rig.FormAsync<frmImageEditor>();
        await _rig.ClickAsync(editor, "btnRotateRight");
        await _rig.ClickAsync(editor, "btnOk");
        await editing;
        await _rig.ClickAsync(tiles[1], "btnDelete");

        await _rig.ClickAsync(capture, "btnReview");
        var review = await _rig.FormAsync<frmDocumentScannerReviewUpload>();
        await _rig.ClickAsync(review, "btnUpload");
        var scanned = await _rig.NextAsync("DOCUMENTSCANNED", "DOCUMENTSCANERROR", "DOCUMENTSCANCANCELLED");
        Assert.Equal(("DOCUMENTSCANNED", PhotoAndScanRig.Scanner, "D-1"), (scanned.Subject, scanned.DeviceId, scanned.GetParameterValueOrNull("UNIQUEDOCSCANID")));

        // The upload is found by the path built from UNIQUEDOCSCANID in ScanAsync.
        var kept = JArray.Parse(await _rig.Uploads.ListAsync()).Single(u => (string)u["path"]! == "/docs/D-1");
        // The name comes from FILENAME and the type from MIMETYPE.
        Assert.Equal(("proof.pdf", "application/pdf"), ((string)kept["filename"]!, (string)kept["content_type"]!));
        var pdf = await _rig.Uploads.FileAsync((int)kept["id"]!);

        // The pages one under the other: 400x300, then the turned one 300x400, in grey.
        using var document = new Bitmap(PdfImage(pdf));
        // Width is the wider page, 400; height is 300 + 400 = 700.
        Assert.Equal(new Size(400, 700), document.Size);
        var pixel = document.GetPixel(200, 150);
        // BLACKANDWHITE was "true", so red, green and blue of a page pixel must lie within 12 of
        // each other.
        Assert.True(Math.Abs(pixel.R - pixel.G) < 12 && Math.Abs(pixel.G - pixel.B) < 12, pixel.ToString());
    }

    [Fact]
    public async Task Document_scanner_keeps_the_pages_when_the_review_is_left_and_reports_cancel()
    {
        // 1000 bytes at most: no page fits, so the review does not offer the upload.
        await ScanAsync("D-2", _rig.Uploads, "image/jpeg", "false", 1000);
        var capture = await _rig.FormAsync<frmDocumentScannerCapture>();
        // Review is off until a page has been scanned.
        Assert.False(await _rig.Ui.RunAsync(() => PhotoAndScanRig.Find<Button>(capture, "btnReview").Enabled));
        await _rig.ClickAsync(capture, "btnScan");
        await _rig.ClickAsync(capture, "btnReview");
        var review = await _rig.FormAsync<frmDocumentScannerReviewUpload>();
        Assert.False(await _rig.Ui.RunAsync(() => PhotoAndScanRig.Find<Button>(review, "btnUpload").Enabled));
        await _rig.ClickAsync(review, "cmdCancel");

        // Leaving the review comes back to the capture form with its pages.
        capture = await _rig.FormAsync<frmDocumentScannerCapture>();
        Assert.Equal("1 page", await _rig.Ui.RunAsync(() => PhotoAndScanRig.Find<Label>(capture, "lblPages").Text));
        await _rig.ClickAsync(capture, "btnCancel");
        var cancelled = await _rig.NextAsync("DOCUMENTSCANNED", "DOCUMENTSCANERROR", "DOCUMENTSCANCANCELLED");
        Assert.Equal(("DOCUMENTSCANCANCELLED", PhotoAndScanRig.Scanner), (cancelled.Subject, cancelled.DeviceId));
        Assert.DoesNotContain("/docs/D-2", await _rig.Uploads.ListAsync());
    }

    [Fact]
    public async Task Document_scanner_reports_a_type_it_cannot_make_and_a_refused_upload()
    {
        // No form is opened for a type the scanner cannot produce; the error is sent at once.
        await ScanAsync("D-3", _rig.Uploads, "application/msword", "false", 5_000_000);
        var error = await _rig.NextAsync("DOCUMENTSCANNED", "DOCUMENTSCANERROR", "DOCUMENTSCANCANCELLED");
        Assert.Equal("DOCUMENTSCANERROR", error.Subject);
        Assert.Contains("application/msword", error.GetParameterValueOrNull("ERRORMSG"));

        // The server takes 1000 bytes at most.
        await ScanAsync("D-4", _rig.SmallUploads, "image/png", "false", 5_000_000);
        var capture = await _rig.FormAsync<frmDocumentScannerCapture>();
        await _rig.ClickAsync(capture, "btnScan");
        await _rig.ClickAsync(capture, "btnReview");
        var review = await _rig.FormAsync<frmDocumentScannerReviewUpload>();
        await _rig.ClickAsync(review, "btnUpload");
        error = await _rig.NextAsync("DOCUMENTSCANNED", "DOCUMENTSCANERROR", "DOCUMENTSCANCANCELLED");
        Assert.Equal(("DOCUMENTSCANERROR", PhotoAndScanRig.Scanner), (error.Subject, error.DeviceId));
        // 413 is the HTTP status for a request body too large.
        Assert.Contains("413", error.GetParameterValueOrNull("ERRORMSG"));
    }

    /// <summary>
    /// MINSIZEBYTES is always 1000; the upload path is "docs/" followed by the scan id, which the
    /// upload checks look up.
    /// </summary>
    private Task ScanAsync(string id, UploadStandIn server, string mimeType, string blackAndWhite, long maxSize) =>
        _rig.SendAsync(PhotoAndScanRig.Scanner, "SCANDOCUMENT",
            ("UNIQUEDOCSCANID", id), ("UPLOADURL", server.Url + "docs/" + id), ("FILENAME", "proof.pdf"), ("MIMETYPE", mimeType),
            ("BLACKANDWHITE", blackAndWhite), ("OPTIONS", ""), ("MINSIZEBYTES", "1000"), ("MAXSIZEBYTES", maxSize.ToString()));

    /// <summary>
    /// Depth first: each control comes before its children.
    /// </summary>
    private static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>
    /// Reads a PDF as far as its picture: the cross-reference entries must point at their objects,
    /// and the image object's JPEG stream is decoded.
    /// </summary>
    private static Image PdfImage(byte[] pdf)
    {
        // Latin-1 maps every byte to one char, so string indexes below are byte offsets, which the
        // MemoryStream over the raw bytes relies on.
        var text = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(pdf);
        Assert.StartsWith("%PDF-1.", text);
        // The number after "startxref" is the cross-reference table's offset; 10 is the length of
        // "startxref\n".
        var xref = int.Parse(text.Substring(text.LastIndexOf("startxref\n") + 10).Split('\n')[0]);
        // Skip(3) passes the "xref" line, the subsection header and object 0's free entry;
        // TakeWhile keeps only in-use entries and stops at the trailer.
        var entries = text.Substring(xref).Split('\n').Skip(3).TakeWhile(l => l.EndsWith(" n ")).ToList();
        for (var i = 0; i < entries.Count; i++)
        {
            // The first 10 characters of entry i are the byte offset of object i + 1, e.g. entry 0
            // must point at "1 0 obj".
            Assert.StartsWith((i + 1) + " 0 obj", text.Substring(int.Parse(entries[i].Substring(0, 10))));
        }

        var image = text.IndexOf("/Subtype /Image");
        // 7 is the length of "stream\n", so start is the first byte of the JPEG data.
        var start = text.IndexOf("stream\n", image) + 7;
        // The first /Length after the image's /Subtype is taken as that image's stream length.
        var length = int.Parse(System.Text.RegularExpressions.Regex.Match(text.Substring(image), @"/Length (\d+)").Groups[1].Value);
        // The length must end exactly at "\nendstream", or the decoded bytes would be cut short or
        // run over.
        Assert.Equal("\nendstream", text.Substring(start + length, 10));
        return Image.FromStream(new MemoryStream(pdf, start, length));
    }
}
