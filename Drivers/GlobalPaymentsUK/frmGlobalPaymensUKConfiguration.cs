/*
 * A Windows Forms dialog that sends report requests to a GlobalPaymentsUK service host and shows
 * its replies. Each button builds a GlobalPaymentsUKReportRequest from LoginInfo.EPosNumber and a
 * fixed command code, then sends its string through Host. Replies come in on Host.MessageRecieved,
 * which is subscribed in OnShown and removed in OnFormClosed. Receipt replies that have auxiliary
 * data are printed through Printer, and command replies are shown as text. Host, LoginInfo and
 * Printer must be set before the form is shown or used. Every status line goes through
 * DisplayMessage into a single label.
 */
using System;
using System.Drawing;
using Torrador.DeviceManager.Devices;
using System.Windows.Forms;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    public class frmGlobalPaymensUKConfiguration : Form
    {
        #region Fields and Constants
        /// <summary>
        /// The verbatim escape makes this the two characters backslash and n, not a line feed.
        /// PrintReport pads reports with it.
        /// </summary>
        private const string NEW_LINE = "\\n";

        private System.ComponentModel.IContainer components;
        private Button btnZBalance;
        private Button btnXBalance;
        private Button btnBanking;
        private Button btnEOD;
        private Button button1;
        private Label lblOutput;
        #endregion

        #region Properties
        /// <summary>
        /// OnShown dereferences Host, so it must be assigned before the form is shown.
        /// </summary>
        public GlobalPaymentsUKServiceHost Host { get; set; }
        public GlobalPaymentsUKLoginInfo LoginInfo { get; set; }
        /// <summary>
        /// Used only by PrintReport when a receipt with auxiliary data arrives.
        /// </summary>
        public ReceiptPrinter Printer { get; set; }
        #endregion

        #region Constructors
        public frmGlobalPaymensUKConfiguration()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The five click handlers differ only in their command code. "Command Sent" is displayed
        /// before SendMessage, so it still shows if sending then throws.
        /// </summary>
        private void btnZBalance_Click(object sender, EventArgs e)
        {
            GlobalPaymentsUKReportRequest request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "ZBAL");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        private void btnBanking_Click(object sender, EventArgs e)
        {
            GlobalPaymentsUKReportRequest request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "BANKING");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        private void btnEOD_Click(object sender, EventArgs e)
        {
            GlobalPaymentsUKReportRequest request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "EOD");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        private void btnXBalance_Click(object sender, EventArgs e)
        {
            GlobalPaymentsUKReportRequest request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "XBAL");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        private void button1_Click(object sender, EventArgs e)
        {
            GlobalPaymentsUKReportRequest request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "REPORT");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Subscribing here and removing in OnFormClosed ties the host events to the form's
            // visible lifetime.
            Host.MessageRecieved += Host_MessageRecieved;
            Host.ClientDisconnected += Host_ClientDisconnected;
        }

        /// <summary>
        /// DisplayMessage marshals to the UI thread, so this handler works on whatever thread the
        /// host raises it from.
        /// </summary>
        private void Host_MessageRecieved(object sender, RawMessageEventArgs args)
        {
            // Message types other than Receipt and Command are parsed and then ignored.
            GlobalPaymentsUKResponseMessage rawMessage = GlobalPaymentsUKResponseMessage.FromString(args.RawMessage);

            if(rawMessage.MessageType == GlobalPaymentsUKResponseMessageType.Receipt)
            {
                GlobalPaymentsUKResponseMessageReceipt message = rawMessage as GlobalPaymentsUKResponseMessageReceipt;

                // An empty auxiliary receipt is only reported, and nothing reaches the printer.
                if (message.AuxiliaryReceipt.ContainsData())
                {
                    DisplayMessage("Sent to printer");
                    PrintReport(message.AuxiliaryReceipt);
                }
                else
                {
                    DisplayMessage("Nothing to send to printer");
                }
            }
            else if (rawMessage.MessageType == GlobalPaymentsUKResponseMessageType.Command)
            {
                GlobalPaymentsUKResponseMessageCommand command = rawMessage as GlobalPaymentsUKResponseMessageCommand;
                DisplayMessage(command.GetUserMessage());
            }
        }

        private void Host_ClientDisconnected(object sender, ClientConnectionEventArgs args)
        {
            DisplayMessage("Disconnected from pinpad");
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            Host.MessageRecieved -= Host_MessageRecieved;
            Host.ClientDisconnected -= Host_ClientDisconnected;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Control.Invoke is synchronous: the caller waits until the UI thread has run the action.
        /// </summary>
        public void InvokeIfRequired(Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        private void DisplayMessage(string message)
        {
            InvokeIfRequired(this, () =>
            {
                // Each call overwrites the label, so only the latest message is visible, prefixed
                // with the local time.
                lblOutput.Text = $"{DateTime.Now.ToLongTimeString()} >> {message}";
            });
        }

        /// <summary>
        /// Prints the report.
        /// </summary>
        /// <param name="data">The data.</param>
        private void PrintReport(string data)
        {
            if (data.ContainsData())
            {
                // The data ends up with two NEW_LINE markers before it and eight after, all as
                // literal backslash-n text. For example, "ABC" becomes that padding around ABC.
                // The next line then adds three real line feeds.
                data = NEW_LINE + NEW_LINE + data + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE;
                data += "\n\n\n";
                Printer.PrintText(data);
            }
        }
        #endregion

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnZBalance = new Button();
            this.btnXBalance = new Button();
            this.btnBanking = new Button();
            this.btnEOD = new Button();
            this.button1 = new Button();
            this.lblOutput = new Label();
            this.SuspendLayout();
            // 
            // btnZBalance
            // 
            this.btnZBalance.Location = new Point(25, 113);
            this.btnZBalance.Name = "btnZBalance";
            this.btnZBalance.Size = new Size(350, 23);
            this.btnZBalance.TabIndex = 0;
            this.btnZBalance.Text = "Z Balance";
            this.btnZBalance.UseVisualStyleBackColor = true;
            this.btnZBalance.Click += new EventHandler(this.btnZBalance_Click);
            // 
            // btnXBalance
            // 
            this.btnXBalance.Location = new Point(25, 84);
            this.btnXBalance.Name = "btnXBalance";
            this.btnXBalance.Size = new Size(350, 23);
            this.btnXBalance.TabIndex = 1;
            this.btnXBalance.Text = "X Balance";
            this.btnXBalance.UseVisualStyleBackColor = true;
            this.btnXBalance.Click += new EventHandler(this.btnXBalance_Click);
            // 
            // btnBanking
            // 
            this.btnBanking.Location = new Point(25, 28);
            this.btnBanking.Name = "btnBanking";
            this.btnBanking.Size = new Size(350, 23);
            this.btnBanking.TabIndex = 2;
            this.btnBanking.Text = "Banking";
            this.btnBanking.UseVisualStyleBackColor = true;
            this.btnBanking.Click += new EventHandler(this.btnBanking_Click);
            // 
            // btnEOD
            // 
            this.btnEOD.Location = new Point(25, 57);
            this.btnEOD.Name = "btnEOD";
            this.btnEOD.Size = new Size(350, 23);
            this.btnEOD.TabIndex = 3;
            this.btnEOD.Text = "EOD";
            this.btnEOD.UseVisualStyleBackColor = true;
            this.btnEOD.Click += new EventHandler(this.btnEOD_Click);
            // 
            // button1
            // 
            this.button1.Location = new Point(25, 142);
            this.button1.Name = "button1";
            this.button1.Size = new Size(350, 23);
            this.button1.TabIndex = 4;
            this.button1.Text = "Print Report";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // lblOutput
            // 
            this.lblOutput.Location = new Point(22, 193);
            this.lblOutput.Name = "lblOutput";
            this.lblOutput.Size = new Size(353, 248);
            this.lblOutput.TabIndex = 6;
            // 
            // frmGlobalPaymensUKConfiguration
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(387, 450);
            this.Controls.Add(this.lblOutput);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnEOD);
            this.Controls.Add(this.btnBanking);
            this.Controls.Add(this.btnXBalance);
            this.Controls.Add(this.btnZBalance);
            this.MaximizeBox = false;
            this.Name = "frmGlobalPaymensUKConfiguration";
            this.Text = "Commands";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
