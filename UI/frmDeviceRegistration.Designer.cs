namespace Torrador.DeviceManager.UI
{
    partial class frmDeviceRegistration
    {
        private System.ComponentModel.IContainer? components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            txtSetupToken = new System.Windows.Forms.TextBox();
            btnRegister = new System.Windows.Forms.Button();
            label2 = new System.Windows.Forms.Label();
            pnlMain = new System.Windows.Forms.Panel();
            btnClearToken = new System.Windows.Forms.Button();
            btnPasteToken = new System.Windows.Forms.Button();
            lblErrorMessage = new System.Windows.Forms.Label();
            pnlMain.SuspendLayout();
            SuspendLayout();
            // 
            // txtSetupToken
            // 
            txtSetupToken.Location = new System.Drawing.Point(62, 3);
            txtSetupToken.Multiline = true;
            txtSetupToken.Name = "txtSetupToken";
            txtSetupToken.Size = new System.Drawing.Size(294, 136);
            txtSetupToken.TabIndex = 0;
            txtSetupToken.TextChanged += new System.EventHandler(txtSetupToken_TextChanged);
            // 
            // btnRegister
            // 
            btnRegister.Location = new System.Drawing.Point(367, 3);
            btnRegister.Name = "btnRegister";
            btnRegister.Size = new System.Drawing.Size(95, 23);
            btnRegister.TabIndex = 1;
            btnRegister.Text = "Register";
            btnRegister.UseVisualStyleBackColor = true;
            btnRegister.Click += new System.EventHandler(btnRegister_Click);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(3, 6);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(41, 15);
            label2.TabIndex = 4;
            label2.Text = "Token:";
            // 
            // pnlMain
            // 
            pnlMain.Controls.Add(btnClearToken);
            pnlMain.Controls.Add(btnPasteToken);
            pnlMain.Controls.Add(btnRegister);
            pnlMain.Controls.Add(txtSetupToken);
            pnlMain.Controls.Add(label2);
            pnlMain.Location = new System.Drawing.Point(12, 48);
            pnlMain.Name = "pnlMain";
            pnlMain.Size = new System.Drawing.Size(472, 170);
            pnlMain.TabIndex = 6;
            // 
            // btnClearToken
            // 
            btnClearToken.Location = new System.Drawing.Point(254, 145);
            btnClearToken.Name = "btnClearToken";
            btnClearToken.Size = new System.Drawing.Size(102, 23);
            btnClearToken.TabIndex = 6;
            btnClearToken.Text = "Clear token";
            btnClearToken.UseVisualStyleBackColor = true;
            btnClearToken.Click += new System.EventHandler(btnClearToken_Click);
            // 
            // btnPasteToken
            // 
            btnPasteToken.Location = new System.Drawing.Point(62, 145);
            btnPasteToken.Name = "btnPasteToken";
            btnPasteToken.Size = new System.Drawing.Size(186, 23);
            btnPasteToken.TabIndex = 5;
            btnPasteToken.Text = "Paste token from clipboard";
            btnPasteToken.UseVisualStyleBackColor = true;
            btnPasteToken.Click += new System.EventHandler(btnPasteToken_Click);
            // 
            // lblErrorMessage
            // 
            lblErrorMessage.ForeColor = System.Drawing.Color.Red;
            lblErrorMessage.Location = new System.Drawing.Point(12, 3);
            lblErrorMessage.Name = "lblErrorMessage";
            lblErrorMessage.Size = new System.Drawing.Size(459, 42);
            lblErrorMessage.TabIndex = 7;
            lblErrorMessage.Text = "Error";
            lblErrorMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmDeviceRegistration
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(483, 230);
            Controls.Add(lblErrorMessage);
            Controls.Add(pnlMain);
            Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmDeviceRegistration";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Register device";
            pnlMain.ResumeLayout(false);
            pnlMain.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TextBox txtSetupToken;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Button btnPasteToken;
        private System.Windows.Forms.Button btnClearToken;
        private System.Windows.Forms.Label lblErrorMessage;
    }
}
