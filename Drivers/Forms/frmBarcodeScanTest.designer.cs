namespace Torrador.DeviceManager.Drivers.Forms
{
    partial class frmBarcodeScanTest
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtBarcode = new System.Windows.Forms.TextBox();
            this.txtGateNo = new System.Windows.Forms.TextBox();
            this.btnBarcodeTest = new System.Windows.Forms.Button();
            this.btnOpenGateTest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Barcode:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Gate No:";
            // 
            // txtBarcode
            // 
            this.txtBarcode.Location = new System.Drawing.Point(66, 3);
            this.txtBarcode.Name = "txtBarcode";
            this.txtBarcode.Size = new System.Drawing.Size(189, 20);
            this.txtBarcode.TabIndex = 2;
            // 
            // txtGateNo
            // 
            this.txtGateNo.Location = new System.Drawing.Point(66, 31);
            this.txtGateNo.Name = "txtGateNo";
            this.txtGateNo.Size = new System.Drawing.Size(189, 20);
            this.txtGateNo.TabIndex = 3;
            // 
            // btnBarcodeTest
            // 
            this.btnBarcodeTest.Location = new System.Drawing.Point(134, 57);
            this.btnBarcodeTest.Name = "btnBarcodeTest";
            this.btnBarcodeTest.Size = new System.Drawing.Size(121, 23);
            this.btnBarcodeTest.TabIndex = 4;
            this.btnBarcodeTest.Text = "Test Barcode Scan";
            this.btnBarcodeTest.UseVisualStyleBackColor = true;
            this.btnBarcodeTest.Click += new System.EventHandler(this.btnBarcodeTest_Click);
            // 
            // btnOpenGateTest
            // 
            this.btnOpenGateTest.Location = new System.Drawing.Point(4, 57);
            this.btnOpenGateTest.Name = "btnOpenGateTest";
            this.btnOpenGateTest.Size = new System.Drawing.Size(124, 23);
            this.btnOpenGateTest.TabIndex = 5;
            this.btnOpenGateTest.Text = "Test Open Gate";
            this.btnOpenGateTest.UseVisualStyleBackColor = true;
            this.btnOpenGateTest.Click += new System.EventHandler(this.btnOpenGateTest_Click);
            // 
            // frmBarcodeScanTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(263, 86);
            this.Controls.Add(this.btnOpenGateTest);
            this.Controls.Add(this.txtBarcode);
            this.Controls.Add(this.btnBarcodeTest);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtGateNo);
            this.Name = "frmBarcodeScanTest";
            this.Text = "frmBarcodeScanTest";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtBarcode;
        private System.Windows.Forms.TextBox txtGateNo;
        private System.Windows.Forms.Button btnBarcodeTest;
        private System.Windows.Forms.Button btnOpenGateTest;
    }
}
