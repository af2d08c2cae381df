using Torrador.DeviceManager.Comms.Models;

namespace Torrador.DeviceManager.UI
{
    /// <summary>
    /// Shows the messages sent to and received from the clients; closing only hides it.
    /// </summary>
    public class frmCommunicationLog : Form
    {
        private ctlCommunicationLog ctlLog;

        public frmCommunicationLog()
        {
            ctlLog = new ctlCommunicationLog { Dock = DockStyle.Fill };
            Controls.Add(ctlLog);
            ClientSize = new Size(700, 333);
            Text = Strings.TITLE_COMMSLOG;
            Icon = Icons.DesktopIcon;
            FormClosing += frmCommunicationLog_FormClosing;
        }

        public void AddMessage(Message message, bool outgoing)
        {
            ctlLog.AddMessage(message, outgoing);
        }

        private void frmCommunicationLog_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // Only a user close becomes a hide, so the form and its log live on for the next show.
            // Other close reasons still close it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                e.Cancel = true;
            }
        }
    }
}
