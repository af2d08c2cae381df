using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;

namespace Torrador.DeviceManager.UI
{
    /// <summary>
    /// One row of the devices list: icon, name, details, and the Test and extra configuration
    /// buttons where the device has them.
    /// </summary>
    public class ctlDevice : UserControl
    {
        public event TestClickedHandler? OnTestClicked;
        public event ExtraConfigurationClickedHandler? OnExtraConfigureClicked;

        private int _deviceId;
        private readonly PictureBox picIcon;
        private readonly Label lblName;
        private readonly Label lblDetails;
        private readonly Button btnTest;
        private readonly Button btnExtraConfig;

        public ctlDevice()
        {
            picIcon = new PictureBox { Location = new Point(4, 4), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom };
            lblName = new Label { Location = new Point(42, 4), Size = new Size(250, 16), Font = new Font(Font, FontStyle.Bold), Name = "lblName" };
            lblDetails = new Label { Location = new Point(42, 22), Size = new Size(250, 30), Name = "lblDetails" };
            btnTest = new Button { Text = "Test", Size = new Size(75, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right, Name = "btnTest" };
            btnExtraConfig = new Button { Size = new Size(75, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right, Name = "btnExtraConfig" };
            // The handlers read _deviceId at click time, so they report the device last loaded.
            // Before LoadDevice they report 0.
            btnTest.Click += (s, e) => OnTestClicked?.Invoke(_deviceId);
            btnExtraConfig.Click += (s, e) => OnExtraConfigureClicked?.Invoke(_deviceId);
            Controls.AddRange(new Control[] { picIcon, lblName, lblDetails, btnTest, btnExtraConfig });
            Size = new Size(466, 56);
            // The buttons are placed after Size is set, so Width is 466: Test sits at 304 and the
            // extra button at 385. The right anchor keeps that gap when the row is resized.
            btnTest.Location = new Point(Width - 162, 4);
            btnExtraConfig.Location = new Point(Width - 81, 4);
            BorderStyle = BorderStyle.FixedSingle;
        }

        public void LoadDevice(Device device)
        {
            _deviceId = device.DeviceId;
            picIcon.Image = ResourceHelper.GetDeviceIcon(device);
            lblName.Text = device.ToFriendlyName() + " (" + device.DeviceId + ")";
            lblDetails.Text = device.GetDeviceDetails();
            // Test is disabled rather than hidden, while the extra button is hidden.
            btnTest.Enabled = device is IDriverTestable;
            btnExtraConfig.Visible = device is IHasExtraConfig;
            // The label is null when the device lacks extra configuration; the button is hidden
            // then anyway.
            btnExtraConfig.Text = (device as IHasExtraConfig)?.ExtraConfigLabel;
        }
    }
}
