using System.ComponentModel;
using System.Drawing;

namespace Torrador.DeviceManager.UI;

public partial class frmProgress
{
    #region Fields

    private IContainer components;
    private System.Windows.Forms.ProgressBar progressBar1;
    private System.Windows.Forms.Label lblMainText;
    private System.Windows.Forms.Label lblSubText;

    #endregion

    #region Methods

    private void InitializeComponent()
    {
        this.progressBar1 = new System.Windows.Forms.ProgressBar();
        this.lblMainText = new System.Windows.Forms.Label();
        this.lblSubText = new System.Windows.Forms.Label();
        this.SuspendLayout();
        //
        // progressBar1
        //
        this.progressBar1.Location = new Point(10, 55);
        this.progressBar1.Name = "progressBar1";
        this.progressBar1.Size = new Size(375, 18);
        this.progressBar1.TabIndex = 0;
        //
        // lblMainText
        //
        this.lblMainText.AutoSize = true;
        this.lblMainText.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.lblMainText.Location = new Point(10, 10);
        this.lblMainText.Name = "lblMainText";
        this.lblMainText.Size = new Size(52, 13);
        this.lblMainText.TabIndex = 1;
        this.lblMainText.Text = "<Main>";
        //
        // lblSubText
        //
        this.lblSubText.AutoSize = true;
        this.lblSubText.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.lblSubText.Location = new Point(10, 26);
        this.lblSubText.Name = "lblSubText";
        this.lblSubText.Size = new Size(61, 13);
        this.lblSubText.TabIndex = 2;
        this.lblSubText.Text = "<Subtext>";
        //
        // frmProgress
        //
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new Size(392, 80);
        this.ControlBox = false;
        this.Controls.Add(this.lblSubText);
        this.Controls.Add(this.lblMainText);
        this.Controls.Add(this.progressBar1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Name = "frmProgress";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Torrador Device Manager";
        this.TopMost = true;
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
