using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.UI
{
    public class DeviceIdChangedEventArgs : EventArgs
    {
        public DeviceIdChangedEventArgs(int oldDeviceId, int newDeviceId)
        {
            OldDeviceId = oldDeviceId;
            NewDeviceId = newDeviceId;
        }

        public int OldDeviceId { get; }
        public int NewDeviceId { get; }
    }

    /// <summary>
    /// Edits one row of the device editor: whether the device is used, its Id, its parent's Id and
    /// its settings.
    /// </summary>
    public class ctlEditDevice : UserControl
    {
        public event EventHandler<DeviceIdChangedEventArgs>? OnDeviceIdChanged;

        private ITorradorDeviceService? _torradorDeviceService;
        private readonly CheckBox chkEnabled;
        private readonly NumericUpDown numDeviceId;
        private readonly NumericUpDown numParentId;
        private readonly PropertyGrid propertyGrid;

        public ctlEditDevice()
        {
            chkEnabled = new CheckBox { Text = "Enabled", Location = new Point(4, 4), AutoSize = true, Name = "chkEnabled" };
            var lblId = new Label { Text = "Id", Location = new Point(100, 7), AutoSize = true };
            // The Id range is 0 to 9999, since Minimum defaults to 0.
            numDeviceId = new NumericUpDown { Location = new Point(125, 4), Width = 60, Maximum = 9999, Name = "numDeviceId" };
            var lblParent = new Label { Text = "Parent Id", Location = new Point(200, 7), AutoSize = true };
            // The parent Id range is -1 to 9999.
            numParentId = new NumericUpDown { Location = new Point(260, 4), Width = 60, Minimum = -1, Maximum = 9999, Name = "numParentId" };
            propertyGrid = new PropertyGrid { Location = new Point(4, 32), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, ToolbarVisible = false, Name = "propertyGrid" };
            Controls.AddRange(new Control[] { chkEnabled, lblId, numDeviceId, lblParent, numParentId, propertyGrid });
            Size = new Size(400, 300);
            // The grid is sized after the control: 392×264 at (4, 32) leaves 4 px on each side.
            // The anchors keep those margins on resize.
            propertyGrid.Size = new Size(392, 264);
        }

        public DeviceData? DeviceData { get; private set; }

        public void SetTorradorDeviceService(ITorradorDeviceService torradorDeviceService)
        {
            _torradorDeviceService = torradorDeviceService;
        }

        /// <summary>
        /// A type that is not used yet gets a new device to edit.
        /// </summary>
        public void SetDevice(DeviceData data)
        {
            DeviceData = data;
            if (data.Device == null)
            {
                // The type needs a public parameterless constructor. The new device is stored in
                // the row, so it stays even if the row is left disabled.
                data.Device = (Device)Activator.CreateInstance(data.DeviceType);
            }

            chkEnabled.Checked = data.Enabled;
            // Setting Value outside Minimum..Maximum throws, so the value is clamped first. An Id
            // of 12000 shows as 9999, and a parent of -5 shows as -1.
            numDeviceId.Value = Math.Max(numDeviceId.Minimum, Math.Min(numDeviceId.Maximum, data.Device.DeviceId));
            numParentId.Value = Math.Max(numParentId.Minimum, Math.Min(numParentId.Maximum, data.Device.ParentDeviceId));
            propertyGrid.SelectedObject = data.Device;
        }

        /// <summary>
        /// Applies what is shown to the row; null when it cannot be, e.g. a used device without an
        /// Id.
        /// </summary>
        public DeviceData? RefreshDeviceData()
        {
            // Null until SetDevice has been called.
            if (DeviceData == null)
            {
                return null;
            }

            // The typed text is read, as it may not have been taken into Value yet.
            if (!int.TryParse(numDeviceId.Text, out var deviceId) || !int.TryParse(numParentId.Text, out var parentDeviceId) || (chkEnabled.Checked && deviceId < 1))
            {
                // A disabled row may keep Id 0. Nothing is written when this check fails.
                MessageBox.Show("A device that is enabled needs an Id of 1 or more, and a parent Id that is a number.", "Invalid Device Id");
                return null;
            }

            // The old Id is taken before the write so that the event can carry both values.
            var oldId = DeviceData.Device.DeviceId;
            DeviceData.Enabled = chkEnabled.Checked;
            DeviceData.Device.DeviceId = deviceId;
            DeviceData.Device.ParentDeviceId = parentDeviceId;

            if (oldId != DeviceData.Device.DeviceId)
            {
                // Raised only after the row holds the new Id, and only when the Id differs.
                OnDeviceIdChanged?.Invoke(this, new DeviceIdChangedEventArgs(oldId, DeviceData.Device.DeviceId));
            }

            return DeviceData;
        }
    }
}
