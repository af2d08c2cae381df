/*
 * Shows one scanned image with Delete and Edit buttons. Delete only raises OnDeleteClicked and
 * leaves removal to the owner. Edit opens a modal image editor on the current picture and replaces
 * the picture when the dialog returns OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers
{
    public class ScannedImageControl : UserControl
    {
        private IContainer components = null;
        private Button btnEdit;
        private Button btnDelete;
        private Panel panel2;
        private PictureBox pictureBox1;
        private Panel panel3;

        public event EventHandler OnDeleteClicked;

        public ScannedImageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The box stretches the image to fit and holds the same reference, so the caller keeps
        /// sharing that image.
        /// </summary>
        public void SetPicture(Image bmp)
        {
            pictureBox1.Image = bmp;
        }

        public Image GetBitmap()
        {
            return pictureBox1.Image;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (OnDeleteClicked != null)
                OnDeleteClicked(this, new EventArgs());
        }

        /// <summary>
        /// The editor is disposed when the dialog closes; any result other than OK leaves the
        /// picture unchanged.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            using (frmImageEditor frmEditor = new frmImageEditor())
            {
                frmEditor.LoadImage(this.GetBitmap());
                if (frmEditor.ShowDialog() == DialogResult.OK)
                    pictureBox1.Image = frmEditor.GetModifiedImage();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnEdit = new Button();
            this.btnDelete = new Button();
            this.panel2 = new Panel();
            this.panel3 = new Panel();
            this.pictureBox1 = new PictureBox();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnEdit.Location = new Point(113, 0);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new Size(63, 23);
            this.btnEdit.TabIndex = 1;
            this.btnEdit.Text = "&Edit";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnDelete.Location = new Point(0, 0);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new Size(53, 23);
            this.btnDelete.TabIndex = 0;
            this.btnDelete.Text = "&Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.Gainsboro;
            this.panel2.BorderStyle = BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(178, 156);
            this.panel2.TabIndex = 2;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnEdit);
            this.panel3.Controls.Add(this.btnDelete);
            this.panel3.Dock = DockStyle.Top;
            this.panel3.Location = new Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(176, 23);
            this.panel3.TabIndex = 4;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.Gainsboro;
            this.pictureBox1.Dock = DockStyle.Fill;
            this.pictureBox1.Location = new Point(0, 23);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(176, 131);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // ScannedImageControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Name = "ScannedImageControl";
            this.Size = new Size(178, 156);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
