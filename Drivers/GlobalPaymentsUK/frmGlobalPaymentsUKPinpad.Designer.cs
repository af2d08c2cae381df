namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
	partial class frmGlobalPaymentsUKPinpad
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblDL1 = new System.Windows.Forms.Label();
			this.lblDL2 = new System.Windows.Forms.Label();
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.lblClickMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblDL1
			// 
			this.lblDL1.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblDL1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDL1.Location = new System.Drawing.Point(6, 6);
			this.lblDL1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblDL1.Name = "lblDL1";
			this.lblDL1.Size = new System.Drawing.Size(656, 29);
			this.lblDL1.TabIndex = 0;
			this.lblDL1.Text = "label1";
			this.lblDL1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblDL2
			// 
			this.lblDL2.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblDL2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDL2.Location = new System.Drawing.Point(6, 35);
			this.lblDL2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblDL2.Name = "lblDL2";
			this.lblDL2.Size = new System.Drawing.Size(656, 29);
			this.lblDL2.TabIndex = 1;
			this.lblDL2.Text = "label1";
			this.lblDL2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblDL2.Visible = false;
			// 
			// btnYes
			// 
			this.btnYes.Location = new System.Drawing.Point(220, 90);
			this.btnYes.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new System.Drawing.Size(108, 27);
			this.btnYes.TabIndex = 2;
			this.btnYes.Text = "Yes";
			this.btnYes.UseVisualStyleBackColor = true;
			// 
			// btnNo
			// 
			this.btnNo.Location = new System.Drawing.Point(336, 90);
			this.btnNo.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new System.Drawing.Size(108, 27);
			this.btnNo.TabIndex = 3;
			this.btnNo.Text = "No";
			this.btnNo.UseVisualStyleBackColor = true;
			// 
			// lblClickMessage
			// 
			this.lblClickMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblClickMessage.Location = new System.Drawing.Point(10, 120);
			this.lblClickMessage.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblClickMessage.Name = "lblClickMessage";
			this.lblClickMessage.Size = new System.Drawing.Size(649, 29);
			this.lblClickMessage.TabIndex = 4;
			this.lblClickMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// frmGlobalPaymentsUKPinpad
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(668, 179);
			this.ControlBox = false;
			this.Controls.Add(this.lblClickMessage);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.lblDL2);
			this.Controls.Add(this.lblDL1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.MaximizeBox = false;
			this.Name = "frmGlobalPaymentsUKPinpad";
			this.Padding = new System.Windows.Forms.Padding(6);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Pinpad - Waiting...";
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label lblDL1;
		private System.Windows.Forms.Label lblDL2;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.Button btnNo;
		private System.Windows.Forms.Label lblClickMessage;
	}
}
