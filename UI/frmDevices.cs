/*
 * Shows one row control per installed device, sorted by device id, and passes each row's Test and
 * extra-configuration clicks on as the form's own events carrying the device id. LoadDevices can
 * be called again to rebuild the rows; Edit opens a modal editor on the last loaded collection, so
 * LoadDevices must run first. A user close hides the form instead of disposing it, so it can be
 * shown again.
 */
using Torrador.DeviceManager.Devices;

namespace Torrador.DeviceManager.UI
{
    public partial class frmDevices : Form
    {
        private DeviceCollection? _installedDevices;
        public event TestClickedHandler? OnTestClicked;
        public event ExtraConfigurationClickedHandler? OnExtraConfigureClicked;

        #region Constructor...
        public frmDevices()
        {
            InitializeComponent();
        }
        #endregion

        #region public methods
        public void LoadDevices(DeviceCollection devices)
        {
            // Removing the old rows first stops a reload from showing each device twice; they are
            // disposed, as nothing shows them again.
            var oldRows = flowLayoutPanel1.Controls.OfType<Control>().ToList();
            flowLayoutPanel1.Controls.Clear();
            oldRows.ForEach(row => row.Dispose());
            _installedDevices = devices;
            List<Device> sortedDevices = new List<Device>(devices);
            // Sort by deviceId
            sortedDevices.Sort(delegate (Device d1, Device d2)
            {
                return d1.DeviceId.CompareTo(d2.DeviceId);
            });

            foreach (Device device in sortedDevices)
            {
                ctlDevice control = new();
                // Rows are 30 pixels narrower than the panel; the top-down, non-wrapping panel
                // keeps this width.
                control.Width = flowLayoutPanel1.Width - 30;
                control.LoadDevice(device);
                flowLayoutPanel1.Controls.Add(control);
                control.OnTestClicked += new TestClickedHandler(control_OnTestClicked);
                control.OnExtraConfigureClicked += new ExtraConfigurationClickedHandler(control_OnExtraConfigureClicked);
            }
        }
        #endregion

        private void control_OnExtraConfigureClicked(int deviceId)
        {
            // With no subscriber the click is dropped.
            if (OnExtraConfigureClicked != null)
            {
                OnExtraConfigureClicked(deviceId);
            }
        }

        private void control_OnTestClicked(int deviceId)
        {
            if (OnTestClicked != null)
            {
                OnTestClicked(deviceId);
            }
        }

        private void frmDevices_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user closes are turned into a hide; other reasons, such as application
            // shutdown, let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                e.Cancel = true;
            }
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            Hide();
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            using (frmEditDevices dlg = new frmEditDevices())
            {
                // The editor gets the same collection shown here; the rows are not reloaded after
                // the dialog closes.
                dlg.Configure(_installedDevices!);
                dlg.ShowDialog();
            }
        }
    }
}
