namespace Torrador.DeviceManager.Drivers
{
    partial class frmOciusPaywareConfiguration
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnReprintCustomerCopy;
        private System.Windows.Forms.Button btnReprintMerchantCopy;
        private System.Windows.Forms.Button btnSubmitOfflineTransactions;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btnReportsX;
        private System.Windows.Forms.Button btnReportsZ;
        private System.Windows.Forms.Button btnReportsTxn;
        private System.Windows.Forms.Button btnReportsLastPrinted;
        private System.Windows.Forms.Button btnReportQ;
        private System.Windows.Forms.Button btnReportsDetailedSettlement;
        private System.Windows.Forms.Button btnReportsSummarySettlement;
        private System.Windows.Forms.Button btnReportsLiveStore;
        private System.Windows.Forms.Button btnReportsSession;
        private System.Windows.Forms.Button btnReportsStoredOfflineTxn;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnReportsSystemInfo;

        protected override void Dispose(bool disposing)
        {
            if(disposing&&(components!=null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.btnReprintCustomerCopy=new System.Windows.Forms.Button();
            this.btnReprintMerchantCopy=new System.Windows.Forms.Button();
            this.btnSubmitOfflineTransactions=new System.Windows.Forms.Button();
            this.groupBox1=new System.Windows.Forms.GroupBox();
            this.groupBox2=new System.Windows.Forms.GroupBox();
            this.groupBox3=new System.Windows.Forms.GroupBox();
            this.btnReportsSystemInfo=new System.Windows.Forms.Button();
            this.btnReportsDetailedSettlement=new System.Windows.Forms.Button();
            this.btnReportsSummarySettlement=new System.Windows.Forms.Button();
            this.btnReportsLiveStore=new System.Windows.Forms.Button();
            this.btnReportsSession=new System.Windows.Forms.Button();
            this.btnReportsStoredOfflineTxn=new System.Windows.Forms.Button();
            this.btnReportsLastPrinted=new System.Windows.Forms.Button();
            this.btnReportQ=new System.Windows.Forms.Button();
            this.btnReportsTxn=new System.Windows.Forms.Button();
            this.btnReportsX=new System.Windows.Forms.Button();
            this.btnReportsZ=new System.Windows.Forms.Button();
            this.btnClose=new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnReprintCustomerCopy
            // 
            this.btnReprintCustomerCopy.Location=new System.Drawing.Point(13,17);
            this.btnReprintCustomerCopy.Name="btnReprintCustomerCopy";
            this.btnReprintCustomerCopy.Size=new System.Drawing.Size(143,23);
            this.btnReprintCustomerCopy.TabIndex=4;
            this.btnReprintCustomerCopy.Text="Customer Copy";
            this.btnReprintCustomerCopy.UseVisualStyleBackColor=true;
            this.btnReprintCustomerCopy.Click+=new System.EventHandler(this.btnReprintCustomerCopy_Click);
            // 
            // btnReprintMerchantCopy
            // 
            this.btnReprintMerchantCopy.Location=new System.Drawing.Point(178,17);
            this.btnReprintMerchantCopy.Name="btnReprintMerchantCopy";
            this.btnReprintMerchantCopy.Size=new System.Drawing.Size(145,23);
            this.btnReprintMerchantCopy.TabIndex=5;
            this.btnReprintMerchantCopy.Text="Merchant Copy";
            this.btnReprintMerchantCopy.UseVisualStyleBackColor=true;
            this.btnReprintMerchantCopy.Click+=new System.EventHandler(this.btnReprintMerchantCopy_Click);
            // 
            // btnSubmitOfflineTransactions
            // 
            this.btnSubmitOfflineTransactions.Location=new System.Drawing.Point(6,19);
            this.btnSubmitOfflineTransactions.Name="btnSubmitOfflineTransactions";
            this.btnSubmitOfflineTransactions.Size=new System.Drawing.Size(152,23);
            this.btnSubmitOfflineTransactions.TabIndex=7;
            this.btnSubmitOfflineTransactions.Text="Submit Offline Transactions (OLS)";
            this.btnSubmitOfflineTransactions.UseVisualStyleBackColor=true;
            this.btnSubmitOfflineTransactions.Click+=new System.EventHandler(this.btnSubmitOfflineTransactions_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnReprintMerchantCopy);
            this.groupBox1.Controls.Add(this.btnReprintCustomerCopy);
            this.groupBox1.Location=new System.Drawing.Point(12,12);
            this.groupBox1.Name="groupBox1";
            this.groupBox1.Size=new System.Drawing.Size(334,51);
            this.groupBox1.TabIndex=8;
            this.groupBox1.TabStop=false;
            this.groupBox1.Text="Print Receipts";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnSubmitOfflineTransactions);
            this.groupBox2.Location=new System.Drawing.Point(12,280);
            this.groupBox2.Name="groupBox2";
            this.groupBox2.Size=new System.Drawing.Size(334,56);
            this.groupBox2.TabIndex=9;
            this.groupBox2.TabStop=false;
            this.groupBox2.Text="Additional Commands";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnReportsSystemInfo);
            this.groupBox3.Controls.Add(this.btnReportsDetailedSettlement);
            this.groupBox3.Controls.Add(this.btnReportsSummarySettlement);
            this.groupBox3.Controls.Add(this.btnReportsLiveStore);
            this.groupBox3.Controls.Add(this.btnReportsSession);
            this.groupBox3.Controls.Add(this.btnReportsStoredOfflineTxn);
            this.groupBox3.Controls.Add(this.btnReportsLastPrinted);
            this.groupBox3.Controls.Add(this.btnReportQ);
            this.groupBox3.Controls.Add(this.btnReportsTxn);
            this.groupBox3.Controls.Add(this.btnReportsX);
            this.groupBox3.Controls.Add(this.btnReportsZ);
            this.groupBox3.Location=new System.Drawing.Point(12,69);
            this.groupBox3.Name="groupBox3";
            this.groupBox3.Size=new System.Drawing.Size(334,205);
            this.groupBox3.TabIndex=10;
            this.groupBox3.TabStop=false;
            this.groupBox3.Text="Reports";
            // 
            // btnReportsSystemInfo
            // 
            this.btnReportsSystemInfo.Location=new System.Drawing.Point(13,165);
            this.btnReportsSystemInfo.Name="btnReportsSystemInfo";
            this.btnReportsSystemInfo.Size=new System.Drawing.Size(145,23);
            this.btnReportsSystemInfo.TabIndex=18;
            this.btnReportsSystemInfo.Text="System Info";
            this.btnReportsSystemInfo.UseVisualStyleBackColor=true;
            this.btnReportsSystemInfo.Click+=new System.EventHandler(this.btnReportsSystemInfo_Click);
            // 
            // btnReportsDetailedSettlement
            // 
            this.btnReportsDetailedSettlement.Location=new System.Drawing.Point(178,134);
            this.btnReportsDetailedSettlement.Name="btnReportsDetailedSettlement";
            this.btnReportsDetailedSettlement.Size=new System.Drawing.Size(145,23);
            this.btnReportsDetailedSettlement.TabIndex=17;
            this.btnReportsDetailedSettlement.Text="Detailed Settlement";
            this.btnReportsDetailedSettlement.UseVisualStyleBackColor=true;
            this.btnReportsDetailedSettlement.Click+=new System.EventHandler(this.btnReportsDetailedSettlement_Click);
            // 
            // btnReportsSummarySettlement
            // 
            this.btnReportsSummarySettlement.Location=new System.Drawing.Point(13,134);
            this.btnReportsSummarySettlement.Name="btnReportsSummarySettlement";
            this.btnReportsSummarySettlement.Size=new System.Drawing.Size(145,23);
            this.btnReportsSummarySettlement.TabIndex=16;
            this.btnReportsSummarySettlement.Text="Summary Settlement";
            this.btnReportsSummarySettlement.UseVisualStyleBackColor=true;
            this.btnReportsSummarySettlement.Click+=new System.EventHandler(this.btnReportsSummarySettlement_Click);
            // 
            // btnReportsLiveStore
            // 
            this.btnReportsLiveStore.Location=new System.Drawing.Point(178,105);
            this.btnReportsLiveStore.Name="btnReportsLiveStore";
            this.btnReportsLiveStore.Size=new System.Drawing.Size(145,23);
            this.btnReportsLiveStore.TabIndex=15;
            this.btnReportsLiveStore.Text="Live Store Report";
            this.btnReportsLiveStore.UseVisualStyleBackColor=true;
            this.btnReportsLiveStore.Click+=new System.EventHandler(this.btnReportsLiveStore_Click);
            // 
            // btnReportsSession
            // 
            this.btnReportsSession.Location=new System.Drawing.Point(13,105);
            this.btnReportsSession.Name="btnReportsSession";
            this.btnReportsSession.Size=new System.Drawing.Size(145,23);
            this.btnReportsSession.TabIndex=14;
            this.btnReportsSession.Text="Session Report";
            this.btnReportsSession.UseVisualStyleBackColor=true;
            this.btnReportsSession.Click+=new System.EventHandler(this.btnReportsSession_Click);
            // 
            // btnReportsStoredOfflineTxn
            // 
            this.btnReportsStoredOfflineTxn.Location=new System.Drawing.Point(178,76);
            this.btnReportsStoredOfflineTxn.Name="btnReportsStoredOfflineTxn";
            this.btnReportsStoredOfflineTxn.Size=new System.Drawing.Size(145,23);
            this.btnReportsStoredOfflineTxn.TabIndex=13;
            this.btnReportsStoredOfflineTxn.Text="Stored Offline Txn Report";
            this.btnReportsStoredOfflineTxn.UseVisualStyleBackColor=true;
            this.btnReportsStoredOfflineTxn.Click+=new System.EventHandler(this.btnReportsStoredOfflineTxn_Click);
            // 
            // btnReportsLastPrinted
            // 
            this.btnReportsLastPrinted.Location=new System.Drawing.Point(13,76);
            this.btnReportsLastPrinted.Name="btnReportsLastPrinted";
            this.btnReportsLastPrinted.Size=new System.Drawing.Size(145,23);
            this.btnReportsLastPrinted.TabIndex=12;
            this.btnReportsLastPrinted.Text="Last Printed Report";
            this.btnReportsLastPrinted.UseVisualStyleBackColor=true;
            this.btnReportsLastPrinted.Click+=new System.EventHandler(this.btnReportsLastPrinted_Click);
            // 
            // btnReportQ
            // 
            this.btnReportQ.Location=new System.Drawing.Point(178,48);
            this.btnReportQ.Name="btnReportQ";
            this.btnReportQ.Size=new System.Drawing.Size(145,23);
            this.btnReportQ.TabIndex=11;
            this.btnReportQ.Text="Q - Report";
            this.btnReportQ.UseVisualStyleBackColor=true;
            this.btnReportQ.Click+=new System.EventHandler(this.btnReportQ_Click);
            // 
            // btnReportsTxn
            // 
            this.btnReportsTxn.Location=new System.Drawing.Point(13,48);
            this.btnReportsTxn.Name="btnReportsTxn";
            this.btnReportsTxn.Size=new System.Drawing.Size(145,23);
            this.btnReportsTxn.TabIndex=10;
            this.btnReportsTxn.Text="Txn - Report";
            this.btnReportsTxn.UseVisualStyleBackColor=true;
            this.btnReportsTxn.Click+=new System.EventHandler(this.btnReportsTxn_Click);
            // 
            // btnReportsX
            // 
            this.btnReportsX.Location=new System.Drawing.Point(178,19);
            this.btnReportsX.Name="btnReportsX";
            this.btnReportsX.Size=new System.Drawing.Size(145,23);
            this.btnReportsX.TabIndex=9;
            this.btnReportsX.Text="X - Report";
            this.btnReportsX.UseVisualStyleBackColor=true;
            this.btnReportsX.Click+=new System.EventHandler(this.btnReportsX_Click);
            // 
            // btnReportsZ
            // 
            this.btnReportsZ.Location=new System.Drawing.Point(13,19);
            this.btnReportsZ.Name="btnReportsZ";
            this.btnReportsZ.Size=new System.Drawing.Size(145,23);
            this.btnReportsZ.TabIndex=8;
            this.btnReportsZ.Text="Z - Report";
            this.btnReportsZ.UseVisualStyleBackColor=true;
            this.btnReportsZ.Click+=new System.EventHandler(this.btnReportsZ_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location=new System.Drawing.Point(12,342);
            this.btnClose.Name="btnClose";
            this.btnClose.Size=new System.Drawing.Size(334,23);
            this.btnClose.TabIndex=11;
            this.btnClose.Text="Close";
            this.btnClose.UseVisualStyleBackColor=true;
            this.btnClose.Click+=new System.EventHandler(this.btnClose_Click);
            // 
            // frmOciusPaywareConfiguration
            // 
            this.AutoScaleDimensions=new System.Drawing.SizeF(6F,13F);
            this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize=new System.Drawing.Size(358,377);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox=false;
            this.Name="frmOciusPaywareConfiguration";
            this.StartPosition=System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text="frmOciusPaywareConfiguration";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
