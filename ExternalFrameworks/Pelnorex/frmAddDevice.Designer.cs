namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex
{
   partial class frmAddDevice
   {
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      private System.Windows.Forms.Label lblDeviceType;
      private System.Windows.Forms.ComboBox cmbDeviceType;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Label label2;
      private System.Windows.Forms.Label label3;
      private System.Windows.Forms.TextBox txtUniqueId;
      private System.Windows.Forms.TextBox txtIPAddress;
      private System.Windows.Forms.TextBox txtPort;
      private System.Windows.Forms.Button btnAddDevice;
      private System.Windows.Forms.Button btnCancel;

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
         lblDeviceType = new Label();
         cmbDeviceType = new ComboBox();
         label1 = new Label();
         label2 = new Label();
         label3 = new Label();
         txtUniqueId = new TextBox();
         txtIPAddress = new TextBox();
         txtPort = new TextBox();
         btnAddDevice = new Button();
         btnCancel = new Button();
         SuspendLayout();
         // 
         // lblDeviceType
         // 
         lblDeviceType.AutoSize = true;
         lblDeviceType.Location = new Point(12, 18);
         lblDeviceType.Name = "lblDeviceType";
         lblDeviceType.Size = new Size(71, 13);
         lblDeviceType.TabIndex = 0;
         lblDeviceType.Text = "Device Type:";
         // 
         // cmbDeviceType
         // 
         cmbDeviceType.DropDownStyle = ComboBoxStyle.DropDownList;
         cmbDeviceType.FormattingEnabled = true;
         cmbDeviceType.Location = new Point(130, 12);
         cmbDeviceType.Name = "cmbDeviceType";
         cmbDeviceType.Size = new Size(206, 21);
         cmbDeviceType.TabIndex = 1;
         cmbDeviceType.SelectedIndexChanged += cmbDeviceType_SelectedIndexChanged;
         // 
         // label1
         // 
         label1.AutoSize = true;
         label1.Location = new Point(12, 49);
         label1.Name = "label1";
         label1.Size = new Size(56, 13);
         label1.TabIndex = 2;
         label1.Text = "Device Id:";
         // 
         // label2
         // 
         label2.AutoSize = true;
         label2.Location = new Point(12, 81);
         label2.Name = "label2";
         label2.Size = new Size(61, 13);
         label2.TabIndex = 3;
         label2.Text = "IP Address:";
         // 
         // label3
         // 
         label3.AutoSize = true;
         label3.Location = new Point(12, 113);
         label3.Name = "label3";
         label3.Size = new Size(29, 13);
         label3.TabIndex = 4;
         label3.Text = "Port:";
         // 
         // txtUniqueId
         // 
         txtUniqueId.Location = new Point(130, 46);
         txtUniqueId.Name = "txtUniqueId";
         txtUniqueId.Size = new Size(206, 20);
         txtUniqueId.TabIndex = 5;
         // 
         // txtIPAddress
         // 
         txtIPAddress.Location = new Point(130, 81);
         txtIPAddress.Name = "txtIPAddress";
         txtIPAddress.Size = new Size(206, 20);
         txtIPAddress.TabIndex = 6;
         // 
         // txtPort
         // 
         txtPort.Location = new Point(130, 113);
         txtPort.Name = "txtPort";
         txtPort.Size = new Size(56, 20);
         txtPort.TabIndex = 7;
         txtPort.Text = "8000";
         // 
         // btnAddDevice
         // 
         btnAddDevice.Location = new Point(180, 153);
         btnAddDevice.Name = "btnAddDevice";
         btnAddDevice.Size = new Size(75, 23);
         btnAddDevice.TabIndex = 8;
         btnAddDevice.Text = "Add Device";
         btnAddDevice.UseVisualStyleBackColor = true;
         btnAddDevice.Click += btnAddDevice_Click;
         // 
         // btnCancel
         // 
         btnCancel.Location = new Point(261, 153);
         btnCancel.Name = "btnCancel";
         btnCancel.Size = new Size(75, 23);
         btnCancel.TabIndex = 9;
         btnCancel.Text = "Cancel";
         btnCancel.UseVisualStyleBackColor = true;
         btnCancel.Click += btnCancel_Click;
         // 
         // frmAddDevice
         // 
         AutoScaleDimensions = new SizeF(6F, 13F);
         AutoScaleMode = AutoScaleMode.Font;
         ClientSize = new Size(349, 185);
         Controls.Add(btnCancel);
         Controls.Add(btnAddDevice);
         Controls.Add(txtPort);
         Controls.Add(txtIPAddress);
         Controls.Add(txtUniqueId);
         Controls.Add(label3);
         Controls.Add(label2);
         Controls.Add(label1);
         Controls.Add(cmbDeviceType);
         Controls.Add(lblDeviceType);
         FormBorderStyle = FormBorderStyle.FixedDialog;
         MaximizeBox = false;
         MinimizeBox = false;
         Name = "frmAddDevice";
         ShowIcon = false;
         ShowInTaskbar = false;
         StartPosition = FormStartPosition.CenterScreen;
         Text = "Add Device";
         ResumeLayout(false);
         PerformLayout();
      }

      #endregion
   }
}
