/*
 * Lets a user manage devices through a PelnorexClient: connect or disconnect, view devices in a
 * grid, send start, stop and remove requests for the selected row, and watch a log of requests,
 * responses and errors. The client arrives through InitializeMe, which subscribes the three event
 * handlers that OnClosing later removes. Client events can arrive on other threads and are
 * marshalled to the UI thread before any control is touched. Every action that changes devices
 * follows up with a get-devices request, but the grid itself is rebuilt only when
 * DevicesListChanged arrives; handleUI then works out which buttons are enabled.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex
{
    public partial class frmConfiguration : Form
    {
        private PelnorexClient _pelnorexClient = null;
        /// <summary>
        /// Holds the id of the most recent start, stop or remove request, and each selected row
        /// overwrites it.
        /// </summary>
        private Guid _lastRequestId = Guid.Empty;

        public frmConfiguration()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Call once after construction and before the form is used: every handler here
        /// dereferences _pelnorexClient. It subscribes to three client events and fills the grid
        /// from the client's current device list.
        /// </summary>
        public void InitializeMe(PelnorexClient cc)
        {
            _pelnorexClient = cc;

            _pelnorexClient.ErrorOccurred += c_ErrorOccurred;
            _pelnorexClient.DevicesListChanged += c_DevicesListChanged;
            _pelnorexClient.ActivityHappened += c_ActivityHappened;

            loadDevices(_pelnorexClient.Devices);

            handleUI();
        }
        /// <summary>
        /// Removing the handlers keeps the client from calling into this form after it closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            _pelnorexClient.ErrorOccurred -= c_ErrorOccurred;
            _pelnorexClient.DevicesListChanged -= c_DevicesListChanged;
            _pelnorexClient.ActivityHappened -= c_ActivityHappened;
        }
        private void c_ActivityHappened(object sender, ActivityHappenedEventArgs e)
        {
            // Uses Invoke, not BeginInvoke, so the thread that raised the event waits until the
            // log line has been appended.
            if (InvokeRequired)
            {
                EventHandler<ActivityHappenedEventArgs> call = c_ActivityHappened;
                object[] p = new object[] { sender, e };
                Invoke(call, p);
                return;
            }

            // Each entry is a header line followed by the activity text and a line break.
            string logText = e.IsResponse ? "---Response---" : "---Request---";
            string finalLogText = $"{logText}{Environment.NewLine}{e.Activity}{Environment.NewLine}";
            txtLog.AppendText(finalLogText);
        }
        private void c_ErrorOccurred(object sender, ErrorOccuredEventArgs e)
        {
            if (InvokeRequired)
            {
                EventHandler<ErrorOccuredEventArgs> call = c_ErrorOccurred;
                object[] p = new object[] { sender, e };
                Invoke(call, p);
                return;
            }

            string err = $"---Error---{Environment.NewLine}{e.Error}{Environment.NewLine}";
            txtLog.AppendText(err);
        }
        private void c_DevicesListChanged(object sender, DevicesListChangedEventArgs args)
        {
            // Re-enters on the UI thread so that the grid and buttons are changed only there.
            if (InvokeRequired)
            {
                EventHandler<DevicesListChangedEventArgs> call = c_DevicesListChanged;
                object[] p = new object[] { sender, args };
                Invoke(call, p);
                return;
            }
            // Rebuilds the grid before handleUI, because handleUI counts the rows to decide which
            // device buttons are enabled.
            loadDevices(args.Devices);

            handleUI();
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            _pelnorexClient.Connect();
            // Updates the buttons from IsConnected as it stands right after Connect returns.
            handleUI();
        }
        private void btnStartDevice_Click(object sender, EventArgs e)
        {
            bool sentRequest = false;
            // The designer sets MultiSelect to false, so at most one row is selected; its Id
            // column, Cells[0], gives the device id.
            if (gridDevices.SelectedRows.Count > 0)
            {
                foreach (DataGridViewRow dr in gridDevices.SelectedRows)
                {
                    string id = Convert.ToString(dr.Cells[0].Value);

                    _lastRequestId = Guid.NewGuid();
                    _pelnorexClient.SendStartDeviceRequest(_lastRequestId, id);
                    sentRequest = true;
                }

                // Asks once for a fresh list after all the requests; the grid changes only when
                // the resulting DevicesListChanged event arrives.
                if (sentRequest)
                {
                    _pelnorexClient.SendGetDevicesRequest(Guid.NewGuid());
                }
            }
        }
        private void btnStopDeviceRequest_Click(object sender, EventArgs e)
        {
            bool sentRequest = false;
            // Follows the same steps as starting a device, but sends a stop request for the
            // selected id.
            if (gridDevices.SelectedRows.Count > 0)
            {
                foreach (DataGridViewRow dr in gridDevices.SelectedRows)
                {
                    string id = Convert.ToString(dr.Cells[0].Value);

                    _lastRequestId = Guid.NewGuid();
                    _pelnorexClient.SendStopDeviceRequest(_lastRequestId, id);
                    sentRequest = true;
                }

                if (sentRequest)
                {
                    _pelnorexClient.SendGetDevicesRequest(Guid.NewGuid());
                }
            }
        }
        private void btnRemoveDevice_Click(object sender, EventArgs e)
        {
            bool sentRequest = false;
            // Follows the same steps as starting a device, but sends a remove request for the
            // selected id.
            if (gridDevices.SelectedRows.Count > 0)
            {
                foreach (DataGridViewRow dr in gridDevices.SelectedRows)
                {
                    string id = Convert.ToString(dr.Cells[0].Value);

                    _lastRequestId = Guid.NewGuid();
                    _pelnorexClient.SendRemoveDeviceRequest(_lastRequestId, id);
                    sentRequest = true;
                }

                if (sentRequest)
                {
                    _pelnorexClient.SendGetDevicesRequest(Guid.NewGuid());
                }
            }
        }
        private void btnAddDevice_Click(object sender, EventArgs e)
        {
            // Shows a modal dialog bound to the same client and refreshes the list only when it
            // returns OK.
            using (frmAddDevice f = new frmAddDevice())
            {
                f.Initialize(_pelnorexClient);
                if (f.ShowDialog() == DialogResult.OK)
                {
                    _pelnorexClient.SendGetDevicesRequest(Guid.NewGuid());
                }
            }
        }

        /// <summary>
        /// First enables the buttons by connection state, then overrides Start, Stop and Remove by
        /// whether the grid has rows. Because a disconnected client clears the grid, those three
        /// end up enabled only when connected with at least one row, while Add, Refresh, Connect
        /// and Disconnect follow the connection alone.
        /// </summary>
        private void handleUI()
        {
            var isConn = _pelnorexClient.IsConnected;

            btnAddDevice.Enabled = isConn;
            btnRemoveDevice.Enabled = isConn;
            btnStartDevice.Enabled = isConn;
            btnStopDeviceRequest.Enabled = isConn;
            btnConnect.Enabled = !isConn;
            btnDisconnect.Enabled = isConn;
            btnRefreshDevicesList.Enabled = isConn;
            
            lblStatus.Text = isConn ? "Connected" : "Not Connected";

            if (!_pelnorexClient.IsConnected)
            {
                gridDevices.Rows.Clear();
            }

            var hasDevices = false;
            if (gridDevices.Rows.Count > 0)
            {
                hasDevices = true;
            }

            btnRemoveDevice.Enabled = hasDevices;
            btnStartDevice.Enabled = hasDevices;
            btnRemoveDevice.Enabled = hasDevices;
            btnStopDeviceRequest.Enabled = hasDevices;
        }

        /// <summary>
        /// Rebuilds every row, which drops the current selection. The value order must match the
        /// designer's columns (Id, Type, Address, Port, State), since the click handlers read the
        /// id from the first cell.
        /// </summary>
        private void loadDevices(IEnumerable<DeviceEntity> devices)
        {
            gridDevices.Rows.Clear();
            foreach (DeviceEntity d in devices)
            {
                gridDevices.Rows.Add(d.DeviceId, d.DeviceType, d.RemoteLocation, d.Port, d.State);
            }
        }
        /// <summary>
        /// Only requests the list; the grid changes when DevicesListChanged arrives.
        /// </summary>
        private void btnRefreshDevicesList_Click(object sender, EventArgs e)
        {
            _pelnorexClient.SendGetDevicesRequest(Guid.NewGuid());
        }
        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            _pelnorexClient.Disconnect();
            handleUI();
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closing the form runs OnClosing, which unsubscribes from the client.
            this.Close();
        }
    }
}
