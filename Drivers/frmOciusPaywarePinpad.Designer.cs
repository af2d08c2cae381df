namespace Torrador.DeviceManager.Drivers
{
    partial class frmOciusPaywarePinpad
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblDL1 = new System.Windows.Forms.Label();
            lblDL2 = new System.Windows.Forms.Label();
            btnYes = new System.Windows.Forms.Button();
            btnNo = new System.Windows.Forms.Button();
            pnlUserInput = new System.Windows.Forms.Panel();
            txtInput = new System.Windows.Forms.TextBox();
            lblAuthCode = new System.Windows.Forms.Label();
            btnOk = new System.Windows.Forms.Button();
            btnExit = new System.Windows.Forms.Button();
            pnlUserInput.SuspendLayout();
            base.SuspendLayout();
            lblDL1.Dock = System.Windows.Forms.DockStyle.Top;
            lblDL1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblDL1.Location = new System.Drawing.Point(6, 6);
            lblDL1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lblDL1.Name = "lblDL1";
            lblDL1.Size = new System.Drawing.Size(767, 29);
            lblDL1.TabIndex = 0;
            lblDL1.Text = "label1";
            lblDL1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            lblDL2.Dock = System.Windows.Forms.DockStyle.Top;
            lblDL2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblDL2.Location = new System.Drawing.Point(6, 35);
            lblDL2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lblDL2.Name = "lblDL2";
            lblDL2.Size = new System.Drawing.Size(767, 54);
            lblDL2.TabIndex = 1;
            lblDL2.Text = "label1";
            lblDL2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            btnYes.Location = new System.Drawing.Point(282, 130);
            btnYes.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            btnYes.Name = "btnYes";
            btnYes.Size = new System.Drawing.Size(108, 27);
            btnYes.TabIndex = 2;
            btnYes.Text = "Yes";
            btnYes.UseVisualStyleBackColor = true;
            btnNo.Location = new System.Drawing.Point(398, 130);
            btnNo.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            btnNo.Name = "btnNo";
            btnNo.Size = new System.Drawing.Size(108, 27);
            btnNo.TabIndex = 3;
            btnNo.Text = "No";
            btnNo.UseVisualStyleBackColor = true;
            pnlUserInput.Controls.Add(txtInput);
            pnlUserInput.Controls.Add(lblAuthCode);
            pnlUserInput.Dock = System.Windows.Forms.DockStyle.Top;
            pnlUserInput.Location = new System.Drawing.Point(6, 89);
            pnlUserInput.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            pnlUserInput.Name = "pnlUserInput";
            pnlUserInput.Size = new System.Drawing.Size(767, 35);
            pnlUserInput.TabIndex = 5;
            pnlUserInput.Visible = false;
            txtInput.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            txtInput.Location = new System.Drawing.Point(335, 7);
            txtInput.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            txtInput.MaxLength = 9;
            txtInput.Name = "txtInput";
            txtInput.Size = new System.Drawing.Size(207, 23);
            txtInput.TabIndex = 1;
            txtInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(txtInput_KeyPress);
            lblAuthCode.AutoSize = true;
            lblAuthCode.Location = new System.Drawing.Point(258, 10);
            lblAuthCode.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lblAuthCode.Name = "lblAuthCode";
            lblAuthCode.Size = new System.Drawing.Size(67, 15);
            lblAuthCode.TabIndex = 0;
            lblAuthCode.Text = "Auth Code:";
            btnOk.Location = new System.Drawing.Point(341, 130);
            btnOk.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(108, 27);
            btnOk.TabIndex = 6;
            btnOk.Text = "Ok";
            btnOk.UseVisualStyleBackColor = true;
            btnExit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            btnExit.Location = new System.Drawing.Point(10, 187);
            btnExit.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            btnExit.Name = "btnExit";
            btnExit.Size = new System.Drawing.Size(108, 27);
            btnExit.TabIndex = 7;
            btnExit.Text = "Cancel";
            btnExit.UseVisualStyleBackColor = true;
            base.AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(779, 232);
            base.ControlBox = false;
            base.Controls.Add(btnExit);
            base.Controls.Add(btnOk);
            base.Controls.Add(pnlUserInput);
            base.Controls.Add(btnNo);
            base.Controls.Add(btnYes);
            base.Controls.Add(lblDL2);
            base.Controls.Add(lblDL1);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            base.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            base.MaximizeBox = false;
            base.Name = "frmOciusPaywarePinpad";
            base.Padding = new System.Windows.Forms.Padding(6);
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "PDQ - Waiting...";
            pnlUserInput.ResumeLayout(false);
            pnlUserInput.PerformLayout();
            base.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblDL1;
        private System.Windows.Forms.Label lblDL2;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.Panel pnlUserInput;
        private System.Windows.Forms.Label lblAuthCode;
        private System.Windows.Forms.TextBox txtInput;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnExit;
    }
}
