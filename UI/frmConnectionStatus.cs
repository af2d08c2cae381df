using Timer = System.Windows.Forms.Timer;
using Torrador.DeviceManager.Comms;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.UI
{
    /// <summary>
    /// The state of the link to the clients: its kind, its status, the connected client programs
    /// and this workstation's registration. Repair and the log are asked of the main form.
    /// </summary>
    public class frmConnectionStatus : Form
    {
        public event RequestRepairHandler? OnRequestRepair;
        public event RequestLogHandler? OnRequestLog;

        private ITorradorDeviceService? _torradorDeviceService;
        private CommunicatorStatus? _communicatorStatus;
        private readonly Label lblDetails;
        private readonly Button btnRepair;
        private readonly Timer timerRefresh;

        public frmConnectionStatus()
        {
            lblDetails = new Label { Location = new Point(12, 12), Size = new Size(396, 150), Name = "lblDetails" };
            btnRepair = new Button { Text = "&Repair", Location = new Point(171, 170), Size = new Size(75, 23), Name = "btnRepair" };
            var btnLog = new Button { Text = "&Log...", Location = new Point(252, 170), Size = new Size(75, 23), Name = "btnLog" };
            var btnClose = new Button { Text = "&Close", Location = new Point(333, 170), Size = new Size(75, 23), Name = "btnClose" };
            // The form only raises the request; the handler does the repair.
            btnRepair.Click += (s, e) => OnRequestRepair?.Invoke();
            btnLog.Click += (s, e) => OnRequestLog?.Invoke();
            btnClose.Click += (s, e) => Hide();
            Controls.AddRange(new Control[] { lblDetails, btnRepair, btnLog, btnClose });

            ClientSize = new Size(420, 205);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Text = Strings.TITLE_CONNECTIONSTATUS;
            Icon = Icons.DesktopIcon;

            // The timer runs only while the form is visible, refreshing once a second.
            timerRefresh = new Timer { Interval = 1000 };
            timerRefresh.Tick += (s, e) => RefreshData();
            // Refreshing on show avoids a first view that is up to a second old. Hiding stops the
            // timer.
            VisibleChanged += (s, e) => { timerRefresh.Enabled = Visible; RefreshData(); };
            FormClosing += frmConnectionStatus_FormClosing;
        }

        public void InitializeData(ITorradorDeviceService torradorDeviceService, CommunicatorStatus communicatorStatus)
        {
            _torradorDeviceService = torradorDeviceService;
            _communicatorStatus = communicatorStatus;
            RefreshData();
        }

        private void RefreshData()
        {
            // Before InitializeData nothing is shown, and ticks in the meantime do nothing.
            if (_communicatorStatus == null)
            {
                return;
            }

            // Null when no registration is saved; the workstation and location lines then show
            // empty names.
            var registration = _torradorDeviceService?.GetRegisterationInfo();
            var clients = _communicatorStatus.ConnectTo.Count == 0 ? Strings.SERVERPROGRAM_NOTCONNECTED : string.Join(", ", _communicatorStatus.ConnectTo);

            // Repair is offered only for the WebSocket link.
            btnRepair.Visible = _communicatorStatus.CommunicatorType == EnumCommunicatorType.WebSocket;
            lblDetails.Text =
                "Link: " + (_communicatorStatus.CommunicatorType == EnumCommunicatorType.VcCom ? Strings.COMMUNICATORTYPE_VCCOM : "WebSocket") + Environment.NewLine +
                string.Format(Strings.TOOLTIP_STATUS, GetStatusText(_communicatorStatus)) + Environment.NewLine +
                "Clients: " + clients + Environment.NewLine + Environment.NewLine +
                "Workstation: " + registration?.WorkstationLocationName + Environment.NewLine +
                "Location: " + registration?.LocationName;
        }

        private static string GetStatusText(CommunicatorStatus status)
        {
            // A repair in progress overrides ConnectionStatus.
            if (status.IsReparing)
            {
                return Strings.CONNECTSTATUS_ATTEMPTING;
            }

            switch (status.ConnectionStatus)
            {
                case HubConnectionStatus.Connected:
                    // Connected and Disconnected are worded by link type, while Reconnecting has a
                    // single text.
                    return status.CommunicatorType == EnumCommunicatorType.WebSocket ? Strings.CONNECTIONSTATUS_HUBCONNECTED : Strings.CONNECTSTATUS_CONNECTED;
                case HubConnectionStatus.Reconnecting:
                    return Strings.CONNECTIONSTATUS_HUBRECONNECTING;
                case HubConnectionStatus.Disconnected:
                    return status.CommunicatorType == EnumCommunicatorType.WebSocket ? Strings.CONNECTIONSTATUS_HUBDISCONNECTED : Strings.CONNECTSTATUS_DISCONNECTED;
                default:
                    return Strings.CONNECTSTATUS_UNKNOWN;
            }
        }

        private void frmConnectionStatus_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // Only a user close is turned into a hide, as in the log form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                e.Cancel = true;
            }
        }
    }
}
