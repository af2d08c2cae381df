/*
 * Shows a captured bitmap for review and lets the user accept it only when its JPEG-encoded byte
 * size falls within a given range. A caller builds the form and calls SetBitmap before showing it.
 * SetBitmap stores the bounds, puts the image in an auto-sizing picture box inside a scrolling
 * panel, measures it through GetFileSize and fills the labels. Upload closes the form with
 * DialogResult.OK, and Cancel returns DialogResult.Cancel through the button's own DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Pdf;
using System.IO;
using Torrador.DeviceManager.Shared;

namespace Torrador.DeviceManager.Drivers
{
    //ReviewUpload form for the Scanner software camera, is used to display the captured image
    public class frmDocumentScannerReviewUpload : Form
    {
        /// <summary>
        /// Inclusive byte bounds for the encoded image size, set only by SetBitmap.
        /// </summary>
        long _minSize;
        long _maxSize;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox picCAM;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.Button cmdCancel;
        internal System.Windows.Forms.Label lbloriginaFileSizeValue;
        internal System.Windows.Forms.Label lbloriginalSizeValue;
        internal System.Windows.Forms.Label lblModifiedSize;
        internal System.Windows.Forms.Label lbloriginalSize;
        internal System.Windows.Forms.Label lblAllowedFileSize;
        internal System.Windows.Forms.Label label2;

        public frmDocumentScannerReviewUpload()
        {
            InitializeComponent();
            
        }

        //assigns code to be used to the picture box in the form and assigns the containing data to the labels
        //if the size of the image is too big or small for the requirements then the upload button becomes disabled
        public void SetBitmap(Bitmap bmp, long minSize, long maxSize)
        {
            _minSize = minSize;
            _maxSize = maxSize;
            // AutoSize grows the picture box to the full bitmap, so the AutoScroll panel scrolls
            // images larger than its 616 by 580 area.
            this.picCAM.SizeMode = PictureBoxSizeMode.AutoSize;
            this.picCAM.Size = bmp.Size;
            this.picCAM.Image = bmp;
            // Must run after the image is assigned, because GetFileSize encodes picCAM.Image.
            long size = GetFileSize();
            this.lbloriginalSizeValue.Text = bmp.Size.ToString();
            this.lbloriginaFileSizeValue.Text = SharedUtilities.FormatKb(size);
            this.lblAllowedFileSize.Text = SharedUtilities.FormatKb(_minSize) + " - " + SharedUtilities.FormatKb(_maxSize);
            // Both bounds are inclusive: with a range of 10000 to 500000 bytes, 500000 passes but
            // 500001 disables Upload.
            if (size < _minSize || size > _maxSize)
            {
                this.btnUpload.Enabled = false;
                this.lbloriginaFileSizeValue.Text += " - does not meet size restrictions";
                this.lbloriginaFileSizeValue.ForeColor = Color.Red;
            }
            else
            {
                this.btnUpload.Enabled = true;
            }
        }

        //The GetFileSize method is used to find the current modified size of the resulting image
        long GetFileSize()
        {
            long size;
            using (MemoryStream stream = new MemoryStream())
            {
                // The measured size is that of a fresh JPEG encoding, not of any file the bitmap
                // came from.
                this.picCAM.Image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                size = stream.Length;
            }
            return size;
        }

        //the upload button is what confirms the image
        private void btnUpload_Click( object sender, EventArgs e)
        {
            // Setting OK before Close lets a ShowDialog caller tell an accepted image from a
            // cancelled one.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.picCAM = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnUpload = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.lbloriginaFileSizeValue = new System.Windows.Forms.Label();
            this.lbloriginalSizeValue = new System.Windows.Forms.Label();
            this.lblModifiedSize = new System.Windows.Forms.Label();
            this.lbloriginalSize = new System.Windows.Forms.Label();
            this.lblAllowedFileSize = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picCAM)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // picCAM
            // 
            this.picCAM.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picCAM.Cursor = System.Windows.Forms.Cursors.SizeAll;
            this.picCAM.Location = new System.Drawing.Point(0, 0);
            this.picCAM.Name = "picCAM";
            this.picCAM.Size = new System.Drawing.Size(616, 580);
            this.picCAM.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picCAM.TabIndex = 3;
            this.picCAM.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.picCAM);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(616, 580);
            this.panel1.TabIndex = 4;
            // 
            // btnUpload
            // 
            this.btnUpload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpload.Location = new System.Drawing.Point(463, 600);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(165, 50);
            this.btnUpload.TabIndex = 8;
            this.btnUpload.Text = "Upload Now";
            this.btnUpload.UseVisualStyleBackColor = true;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(12, 600);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 50);
            this.cmdCancel.TabIndex = 9;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // lbloriginaFileSizeValue
            // 
            this.lbloriginaFileSizeValue.Location = new System.Drawing.Point(159, 622);
            this.lbloriginaFileSizeValue.Name = "lbloriginaFileSizeValue";
            this.lbloriginaFileSizeValue.Size = new System.Drawing.Size(300, 13);
            this.lbloriginaFileSizeValue.TabIndex = 22;
            // 
            // lbloriginalSizeValue
            // 
            this.lbloriginalSizeValue.Location = new System.Drawing.Point(159, 602);
            this.lbloriginalSizeValue.Name = "lbloriginalSizeValue";
            this.lbloriginalSizeValue.Size = new System.Drawing.Size(300, 13);
            this.lbloriginalSizeValue.TabIndex = 21;
            this.lbloriginalSizeValue.Text = "Original Dimensions:";
            // 
            // lblModifiedSize
            // 
            this.lblModifiedSize.AutoSize = true;
            this.lblModifiedSize.Location = new System.Drawing.Point(86, 622);
            this.lblModifiedSize.Name = "lblModifiedSize";
            this.lblModifiedSize.Size = new System.Drawing.Size(67, 13);
            this.lblModifiedSize.TabIndex = 20;
            this.lblModifiedSize.Text = "Current Size:";
            // 
            // lbloriginalSize
            // 
            this.lbloriginalSize.AutoSize = true;
            this.lbloriginalSize.Location = new System.Drawing.Point(90, 602);
            this.lbloriginalSize.Name = "lbloriginalSize";
            this.lbloriginalSize.Size = new System.Drawing.Size(64, 13);
            this.lbloriginalSize.TabIndex = 19;
            this.lbloriginalSize.Text = "Dimensions:";
            // 
            // lblAllowedFileSize
            // 
            this.lblAllowedFileSize.Location = new System.Drawing.Point(159, 642);
            this.lblAllowedFileSize.Name = "lblAllowedFileSize";
            this.lblAllowedFileSize.Size = new System.Drawing.Size(300, 13);
            this.lblAllowedFileSize.TabIndex = 24;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(86, 642);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 23;
            this.label2.Text = "Allowed Size:";
            // 
            // frmDocumentScannerReviewUpload
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(643, 662);
            this.Controls.Add(this.lblAllowedFileSize);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbloriginaFileSizeValue);
            this.Controls.Add(this.lbloriginalSizeValue);
            this.Controls.Add(this.lblModifiedSize);
            this.Controls.Add(this.lbloriginalSize);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.btnUpload);
            this.Controls.Add(this.panel1);
            this.Name = "frmDocumentScannerReviewUpload";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmDocumentScannerReviewUpload";
            ((System.ComponentModel.ISupportInitialize)(this.picCAM)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
