using System.Drawing;

namespace Torrador.DeviceManager.UI;

public partial class frmUpdatePrompt
{
    #region Fields

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button btnInstallNow;
    private System.Windows.Forms.Button btnLater;

    #endregion

    #region Methods

    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUpdatePrompt));
        this.label1 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.btnInstallNow = new System.Windows.Forms.Button();
        this.btnLater = new System.Windows.Forms.Button();
        SuspendLayout();
        // 
        // label1
        // 
        this.label1.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.label1.Location = new Point(12, 18);
        this.label1.Name = "label1";
        this.label1.Size = new Size(362, 26);
        this.label1.TabIndex = 0;
        this.label1.Text = "A new version of Device Manager is available for install.";
        // 
        // label2
        // 
        this.label2.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.label2.Location = new Point(12, 35);
        this.label2.Name = "label2";
        this.label2.Size = new Size(362, 26);
        this.label2.TabIndex = 1;
        this.label2.Text = "Please install this version now to ensure operational compatibility";
        // 
        // label3
        // 
        this.label3.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.label3.ForeColor = Color.Red;
        this.label3.Location = new Point(12, 65);
        this.label3.Name = "label3";
        this.label3.Size = new Size(362, 64);
        this.label3.TabIndex = 2;
        this.label3.Text = resources.GetString("label3.Text");
        // 
        // btnInstallNow
        // 
        this.btnInstallNow.Location = new Point(152, 219);
        this.btnInstallNow.Name = "btnInstallNow";
        this.btnInstallNow.Size = new Size(75, 23);
        this.btnInstallNow.TabIndex = 3;
        this.btnInstallNow.Text = "Install Now";
        this.btnInstallNow.UseVisualStyleBackColor = true;
        this.btnInstallNow.Click += btnInstallNow_Click;
        // 
        // btnLater
        // 
        this.btnLater.Location = new Point(12, 219);
        this.btnLater.Name = "btnLater";
        this.btnLater.Size = new Size(75, 23);
        this.btnLater.TabIndex = 4;
        this.btnLater.Text = "Later";
        this.btnLater.UseVisualStyleBackColor = true;
        this.btnLater.Click += btnLater_Click;
        // 
        // frmUpdatePrompt
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Text = "Torrador Device Manager";
        this.ClientSize = new Size(378, 254);
        this.ControlBox = false;
        this.Controls.Add(this.btnLater);
        this.Controls.Add(this.btnInstallNow);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        this.Name = "frmUpdatePrompt";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        ResumeLayout(false);
    }
    #endregion
}
