/*
 * Registers this machine with the device service using a setup token, then shows the assigned
 * workstation and club and closes with an OK result. Initialize must run before Register is
 * clicked, since it supplies the service that the click handler uses without a null check.
 * Failures leave the dialog open with the panel re-enabled and a message in the red label.
 */
using Torrador.DeviceManager.Shared.TorradorDevice;
using Torrador.Apis.Devices.Client;

namespace Torrador.DeviceManager.UI
{
    public partial class frmDeviceRegistration : Form
    {
        private ITorradorDeviceService? _torradorDeviceService;
        /// <summary>
        /// When true, closing the dialog with a Cancel result asks the user to confirm first; see
        /// OnFormClosing.
        /// </summary>
        private bool _quitIfFailure;

        public frmDeviceRegistration()
        {
            InitializeComponent();
            // The machine name in the title is the same name sent when registering.
            Text = "Register device - " + Environment.MachineName;
            resetUI();
        }

        public void Initialize(ITorradorDeviceService torradorDeviceService, string errorMessage, bool quitIfFailure)
        {
            _torradorDeviceService = torradorDeviceService;
            _quitIfFailure = quitIfFailure;
            setError(errorMessage);
        }

        private async void btnRegister_Click(object sender, EventArgs e)
        {
            try
            {
                // A token of only whitespace counts as missing; any other token is sent exactly as
                // typed, without trimming.
                if (string.IsNullOrWhiteSpace(txtSetupToken.Text)) { setError("Token is required."); return; }
                Cursor.Current = Cursors.WaitCursor;
                // Disabling the panel blocks a second click or edits while the request runs; every
                // catch re-enables it through resetUI, while the success path closes the form
                // instead.
                pnlMain.Enabled = false;
                btnRegister.Text = "Registering...";
                setError(string.Empty);

                await _torradorDeviceService!.RegisterDeviceAsync(Environment.MachineName, txtSetupToken.Text);

                // Display new configuration
                TorradorDeviceConfigurationModel configurationModel = _torradorDeviceService.GetRegisterationInfo();
                string message = "";
                message += "Workstation: " + configurationModel!.WorkstationLocationName + " " + Environment.NewLine;
                message += "Club: " + configurationModel!.LocationName + " " + Environment.NewLine;
                message += Environment.NewLine;
                message += Environment.NewLine;

                setError(string.Empty);

                MessageBox.Show(message, "Device registered successfully");

                // Setting OK before Close keeps OnFormClosing from asking the quit question.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (ApiException<ApiErrorResponse> ex)
            {
                // This catch is tried before the 401/403 one, so a structured server message is
                // shown in preference to the generic token text.
                resetUI();
                setError(ex.Result.Message);
            }
            catch (ApiException ex) when (ex.StatusCode is 403 or 401)
            {
                resetUI();
                setError("The token provided is invalid. Please provide a valid token to register this device.");
            }
            catch (Exception ex)
            {
                resetUI();
                setError(ex.Message);
            }
            finally
            {
                // Restores the cursor on every path, including the early return for a missing
                // token.
                Cursor.Current = Cursors.Default;
            }
        }

        private void resetUI()
        {
            pnlMain.Enabled = true;
            btnRegister.Text = "Register";
            setClearTokenButtonState();
        }

        private void setError(string error)
        {
            lblErrorMessage.Text = error;
        }

        private void btnPasteToken_Click(object sender, EventArgs e)
        {
            IDataObject? clipboardData = Clipboard.GetDataObject();
            if (clipboardData != null && clipboardData.GetDataPresent(DataFormats.Text))
            {
                // Emptying the box first makes Paste replace the whole token instead of inserting
                // at the caret.
                txtSetupToken!.Text = "";
                txtSetupToken.Paste();
            }
        }

        private void txtSetupToken_TextChanged(object sender, EventArgs e)
        {
            setClearTokenButtonState();
        }

        private void btnClearToken_Click(object sender, EventArgs e)
        {
            txtSetupToken!.Text = "";
        }

        private void setClearTokenButtonState()
        {
            // Runs on every text change, including clears and pastes, so the Clear button is
            // enabled only while the box holds text.
            btnClearToken!.Enabled = (txtSetupToken!.Text ?? "").Length > 0;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.Cancel && _quitIfFailure)
            {
                // Answering No cancels the close and leaves the dialog open for another try.
                if (MessageBox.Show(DeviceManagerStrings.DeviceRegistration_Quit_WarnUser, DeviceManagerStrings.DeviceRegistration_Quit_Title, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
