/*
 * Shows a startup splash, then stays hidden and runs the app from a tray icon. On its first
 * activation it checks device registration and runs the registration dialog when needed, loads
 * settings and passes the gate list to the first gate-capable device. It then starts a background
 * service whose end event hands back the built program. A token refresh service starts last. From
 * then on the program's communicator and status events drive tray balloons, the tray icon, the
 * Repair menu item and the communication log, each routed to the UI thread by a matching Invoke
 * helper. Closing the form clears the program and detaches the handlers attached at startup.
 */
using Torrador.DeviceManager.Comms;
using Torrador.DeviceManager.Comms.Models;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.Extensions;
using Torrador.DeviceManager.Shared.TorradorDevice;
using Microsoft.VisualStudio.Threading;
using Torrador.Apis.Devices.Client;

namespace Torrador.DeviceManager.UI
{
    /// <summary>
    /// Most members read m_CustomClientProgram, which stays null until the startup service raises
    /// its end event, so they only work after startup has ended.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Balloon timeout in milliseconds, passed to every ShowBalloonTip call made by this form.
        /// </summary>
        private const int AUTO_CLOSE = 0;

        /// <summary>
        /// Assigned only in startupBackgroundService_OnEndAsync. timerPulse_Tick and
        /// FrmMain_FormClosed check it for null because it is unset until then.
        /// </summary>
        private DeviceManagerProgram m_CustomClientProgram;
        /// <summary>
        /// Created hidden in SetupUI and shown on request, from the tray menu, a balloon click or
        /// the status form.
        /// </summary>
        private frmConnectionStatus? m_frmConnectionStatus;
        /// <summary>
        /// Created hidden in SetupUI. UpdateUI appends every sent and received message to it.
        /// </summary>
        private frmCommunicationLog? m_frmCommunicationLog;
        /// <summary>
        /// Created hidden in SetupUI and filled with the program's device list. It stays null
        /// before that, which devicesToolStripMenuItem_Click checks.
        /// </summary>
        private frmDevices? m_frmDevices;
        /// <summary>
        /// Created in DoStartupAsync. Its events carry progress text, errors and the finished
        /// program back to this form.
        /// </summary>
        private StartupBackgroundService? _startupBackgroundService;
        /// <summary>
        /// Device list passed in by the caller. It seeds the startup service and is searched for
        /// the gate-capable device in ProcessGatesAsync.
        /// </summary>
        private DeviceCollection _devices;
        /// <summary>
        /// Service used for registration, token refresh, settings and gate lookup. It is also
        /// passed to the startup, refresh and status helpers.
        /// </summary>
        private ITorradorDeviceService _torradorDeviceService;
        /// <summary>
        /// Started by SetupTokenRefreshServiceAsync, the last step of the startup sequence. It
        /// reports failures through OnError.
        /// </summary>
        private RefreshTokenBackgroundService? _refreshTokenBackgroundService;
        /// <summary>
        /// Created in SetupTokenRefreshServiceAsync and cancelled only by QuitApplication. It is
        /// null if the app quits before that step.
        /// </summary>
        private CancellationTokenSource? _refreshTokenCancellationTokenSource;

        /// <summary>
        /// Text of the splash status label. The startup service's progress event and UpdateProgress
        /// both write it.
        /// </summary>
        public string MajorProgress
        {
            get
            {
                // Returns the label text exactly as last set. Before the first update this is the
                // empty string the constructor assigns.
                return lblMajorProgress.Text;
            }
            // Refresh plus DoEvents forces the label to repaint right away, because during startup
            // the UI thread may be busy and would otherwise show the new text late.
            set
            {
                lblMajorProgress.Text = value;
                this.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// The constructor used for a real run. It stores the dependencies and hooks Activated,
        /// which starts the whole startup sequence, and FormClosed, which clears the program.
        /// </summary>
        public frmMain(DeviceCollection devices, ITorradorDeviceService torradorDeviceService)
        {
            this.InitializeComponent();

            _devices = devices;
            _torradorDeviceService = torradorDeviceService;

            // Replaces the designer's placeholder with the version text, for example "Version: "
            // followed by whatever the utility returns.
            lblVersion.Text = @"Version: " + DeviceManagerUtilities.GetVersionNumberForDisplay();

            // Clears the designer placeholder so the splash shows no status until the first
            // progress update.
            lblMajorProgress.Text = "";

            this.Activated += FrmMain_Activated;
            // Unhooked nowhere in this form. Closing the form is what triggers the graceful clear
            // of the program.
            this.FormClosed += FrmMain_FormClosed;
            
            // Hidden until SetupUI knows the communicator type. Only a WebSocket link shows the
            // item again.
            repairToolStripMenuItem.Visible = false;
        }

        /// <summary>
        /// Builds the controls only. It sets neither the device collection nor the service and
        /// attaches no Activated handler, so no startup sequence runs for a form made this way.
        /// </summary>
        public frmMain()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Activated fires every time the form gains focus. The _firstActivate flag limits the
        /// startup sequence to the first of these events.
        /// </summary>
        private async void FrmMain_Activated(object? sender, EventArgs e)
        {
            if (_firstActivate)
            {
                // Cleared before the first await so that later Activated events, raised while the
                // startup steps below are still awaiting, skip the whole sequence instead of
                // starting it again.
                _firstActivate = false;

                // Pumps pending window messages a few times so the splash panel is painted before
                // the registration check, which may open a modal dialog.
                for (int i = 0; i < 10; i++)
                    Application.DoEvents();

                // Order matters: settings, gates and startup all read the registration record, so
                // they run only after registration has been confirmed or completed. A false result
                // ends the application here.
                if (!await CheckForRegistrationAsync())
                {
                    // Reached when registration is declined, the dialog is cancelled or the
                    // service reports an error other than 401/403.
                    QuitApplication();
                    return;
                }

                // Runs only once a registration record is confirmed or newly completed.
                await _torradorDeviceService.InitializeSettingsAsync();

                // Gates go to the gate device before the startup service runs over the same device
                // collection.
                await ProcessGatesAsync();

                // Starts the background startup. The finished program arrives later through the
                // OnEnd event rather than as a return value.
                await DoStartupAsync();

                // The refresh service starts last; QuitApplication can only cancel it once its
                // token source exists, which is after this step.
                await SetupTokenRefreshServiceAsync();
            }
        }

        /// <summary>
        /// Runs as async void. Handlers are detached only after the graceful clear has been
        /// awaited, so events raised while clearing still reach this form.
        /// </summary>
        private async void FrmMain_FormClosed(object? sender, FormClosedEventArgs e)
        {
            // Null when the form closes before startup has ended. In that case there is nothing to
            // clear and no handler to detach.
            if (m_CustomClientProgram != null)
            {
                await m_CustomClientProgram.ClearGracefullyAsync();
            }

            // Checked again after the await; the detach block below mirrors the six subscriptions
            // made in startupBackgroundService_OnEndAsync.
            if (m_CustomClientProgram != null)
            {
                m_CustomClientProgram.Communicator.OnErrorOccurred -= Communicator_OnErrorOccurredAsync;
                m_CustomClientProgram.OnNotifyMessage -= Communicator_OnNotifyMessage;

                m_CustomClientProgram.Communicator.CommunicatorStatus.OnSetRepairing -= CommunicatorStatus_OnSetRepairingAsync;
                m_CustomClientProgram.Communicator.CommunicatorStatus.OnClientAdded -= CommunicatorStatus_OnClientAddedAsync;
                m_CustomClientProgram.Communicator.CommunicatorStatus.OnClientRemoved -= CommunicatorStatus_OnClientRemovedAsync;
                m_CustomClientProgram.Communicator.CommunicatorStatus.OnConnectionStatusChanged -= CommunicatorStatus_OnConnectionStatusChangedAsync;
            }
        }

        /// <summary>
        /// The startup end event may arrive off the UI thread. BeginInvoke queues SetupUI there and
        /// returns without waiting for it.
        /// </summary>
        private void SetupUIInvoke()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(() =>
                {
                    SetupUI();
                });

                return;
            }

            SetupUI();
        }

        /// <summary>
        /// Must run on the UI thread and only after startupBackgroundService_OnEndAsync has set
        /// m_CustomClientProgram, because every line here reads from it.
        /// </summary>
        private void SetupUI()
        {
            // The status form's repair and log requests route back to RepairConnectionAsync and
            // ShowLog.
            m_frmConnectionStatus = new frmConnectionStatus();
            m_frmConnectionStatus.OnRequestRepair += m_frmConnectionStatus_OnRequestRepair;
            m_frmConnectionStatus.OnRequestLog += m_frmConnectionStatus_OnRequestLog;

            m_frmConnectionStatus.Visible = false;

            // Receives the same status object whose events update the tray icon here, so both
            // views read one source.
            m_frmConnectionStatus.InitializeData(_torradorDeviceService, m_CustomClientProgram.Communicator.CommunicatorStatus);

            m_frmCommunicationLog = new frmCommunicationLog();
            m_frmCommunicationLog.Visible = false;

            m_frmDevices = new frmDevices();
            // Filled from the program's device list, the same list the test and configure clicks
            // are resolved against.
            m_frmDevices.LoadDevices(m_CustomClientProgram.Devices);
            m_frmDevices.Visible = false;

            // Both buttons report only a device id, which the handlers look up in the program's
            // device list.
            m_frmDevices.OnTestClicked += m_frmDevices_OnTestClicked;
            m_frmDevices.OnExtraConfigureClicked += m_frmDevices_OnExtraConfigureClicked;

            // Message events are attached only here, after the log form exists, so UpdateUI always
            // has a form to write to.
            m_CustomClientProgram.OnMessageReceived += Communicator_OnMessageReceivedAsync;
            m_CustomClientProgram.OnMessageSent += Communicator_OnMessageSentAsync;

            // The main form is only a splash. Once the program is ready it stays hidden and the
            // tray icon becomes the only entry point.
            this.Visible = false;
            this.Hide();

            // Only devices that implement ISupportsNotifyMessage are hooked. Their notices appear
            // as Info balloons through ShowErrorTooltip.
            foreach (var device in m_CustomClientProgram.Devices)
            {
                if (device is ISupportsNotifyMessage)
                {
                    (device as ISupportsNotifyMessage).OnNotifyMessage += notifyMessage_OnNotifyMessage;
                }
            }

            // Repair only relevant for websocket connection
            repairToolStripMenuItem.Visible = m_CustomClientProgram.Communicator.CommunicatorStatus.CommunicatorType == EnumCommunicatorType.WebSocket;
        }

        /// <summary>
        /// Builds the startup service, wires its three events and starts it. It runs once, from the
        /// first activation.
        /// </summary>
        private async Task DoStartupAsync()
        {
            // The form itself is passed in, and progress text comes back through OnProgress into
            // MajorProgress.
            _startupBackgroundService = new StartupBackgroundService(_devices, this, _torradorDeviceService);
            // Handlers are attached before StartAsync, so events raised during the start itself
            // are not missed.
            _startupBackgroundService.OnEnd += startupBackgroundService_OnEndAsync;
            _startupBackgroundService.OnProgress += startupBackgroundService_OnProgressAsync;
            _startupBackgroundService.OnError += _startupBackgroundService_OnErrorAsync;

            // A fresh token that is never cancelled; startup cannot be interrupted from this form.
            await _startupBackgroundService.StartAsync(new CancellationToken());
        }

        /// <summary>
        /// A startup error shows as an error balloon and is also appended to the log file.
        /// </summary>
        private Task _startupBackgroundService_OnErrorAsync(object? sender, string args)
        {
            ShowErrorTooltipInvoke("Error during communication", args, ToolTipIcon.Error);

            SharedUtilities.AddToLogFile(args);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes straight to MajorProgress, whose setter repaints the splash and pumps pending
        /// messages.
        /// </summary>
        private async Task startupBackgroundService_OnProgressAsync(object? sender, string args)
        {
            this.MajorProgress = args;

            await Task.CompletedTask;
        }

        /// <summary>
        /// Receives the built program from the startup service. Handlers are attached before the UI
        /// is set up, so status changes raised during setup still update the tray icon.
        /// </summary>
        private Task startupBackgroundService_OnEndAsync(object? sender, DeviceManagerProgram args)
        {
            // Stored first, because every handler attached below and SetupUI read this field.
            m_CustomClientProgram = args;

            m_CustomClientProgram.Communicator.OnErrorOccurred += Communicator_OnErrorOccurredAsync;
            m_CustomClientProgram.OnNotifyMessage += Communicator_OnNotifyMessage;

            m_CustomClientProgram.Communicator.CommunicatorStatus.OnSetRepairing += CommunicatorStatus_OnSetRepairingAsync;
            m_CustomClientProgram.Communicator.CommunicatorStatus.OnClientAdded += CommunicatorStatus_OnClientAddedAsync;
            m_CustomClientProgram.Communicator.CommunicatorStatus.OnClientRemoved += CommunicatorStatus_OnClientRemovedAsync;
            m_CustomClientProgram.Communicator.CommunicatorStatus.OnConnectionStatusChanged += CommunicatorStatus_OnConnectionStatusChangedAsync;

            // Both calls post to the UI thread when needed, so SetupUI runs before the queued icon
            // update and the menu state it depends on exists.
            this.SetupUIInvoke();
            this.UpdateTrayIconInvoke();

            // The pulse timer fires once. Its first tick shows the startup notices and then stops
            // the timer.
            timerPulse.Interval = 1000;
            timerPulse.Enabled = true;
            timerPulse.Start();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Connection changes and client add or remove events all lead to a full recompute of the
        /// icon. The argument values themselves are not used.
        /// </summary>
        private Task CommunicatorStatus_OnConnectionStatusChangedAsync(object? sender, HubConnectionStatus args)
        {
            this.UpdateTrayIconInvoke();
            return Task.CompletedTask;
        }

        private Task CommunicatorStatus_OnClientRemovedAsync(object? sender, string args)
        {
            this.UpdateTrayIconInvoke();

            return Task.CompletedTask;
        }

        private Task CommunicatorStatus_OnClientAddedAsync(object? sender, string args)
        {
            this.UpdateTrayIconInvoke();

            return Task.CompletedTask;
        }

        /// <summary>
        /// The icon state comes from IsReparing on the status object, not from the bool argument.
        /// </summary>
        private Task CommunicatorStatus_OnSetRepairingAsync(object? sender, bool args)
        {
            this.UpdateRepairingMenuItemInvoke();

            return Task.CompletedTask;
        }

        /// <summary>
        /// The balloon shows only the error message, while the log file gets the message followed
        /// by "Stack:" and the stack trace.
        /// </summary>
        private Task Communicator_OnErrorOccurredAsync(object? sender, ErrorOccurredEventArgs args)
        {
            ShowErrorTooltipInvoke("Error during communication", args.Error.Message, ToolTipIcon.Error);

            SharedUtilities.AddToLogFile(args.Error.Message + "Stack:" + args.Error.StackTrace);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Program-level notices use NotifyInfoMessage, which shows a null title as empty and no
        /// placeholder text.
        /// </summary>
        private void Communicator_OnNotifyMessage(object? sender, NotifyUserMessageEventArgs e)
        {
            this.NotifyInfoMessageInvoke(e.Title, e.Message);
        }

        /// <summary>
        /// Device notices go through ShowErrorTooltip with an Info icon, so a blank title or text
        /// shows the "Unknown error" placeholder.
        /// </summary>
        private void notifyMessage_OnNotifyMessage(object? sender, NotifyUserMessageEventArgs e)
        {
            this.ShowErrorTooltipInvoke(e.Title, e.Message, ToolTipIcon.Info);
        }

        /// <summary>
        /// Posts to the UI thread with BeginInvoke when called from another thread and returns
        /// without waiting. Otherwise it shows the balloon directly.
        /// </summary>
        private void ShowErrorTooltipInvoke(string title, string errorMessage, ToolTipIcon icon)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(() =>
                {
                    this.ShowErrorTooltip(title, errorMessage, icon);
                });

                return;
            }

            this.ShowErrorTooltip(title, errorMessage, icon);
        }

        /// <summary>
        /// Reuses the single tray icon's balloon, so a later call replaces any balloon still on
        /// screen.
        /// </summary>
        private void ShowErrorTooltip(string title, string errorMessage, ToolTipIcon icon)
        {
            // Blank title or text falls back to a fixed placeholder so the balloon is never shown
            // empty.
            string shownTitle = title.ContainsData() ? title : "Unknown error";
            string shownText = errorMessage.ContainsData() ? errorMessage : "Unknown error";

            notifyIconTray.BalloonTipTitle = shownTitle;
            notifyIconTray.BalloonTipText = shownText;
            notifyIconTray.BalloonTipIcon = icon;
            // With zero the timeout is left to the system default rather than closing at once.
            notifyIconTray.ShowBalloonTip(AUTO_CLOSE);
        }

        #region Device Button Actions

        /// <summary>
        /// The cast yields null for a device that lacks IHasExtraConfig, and then the click does
        /// nothing.
        /// </summary>
        private void m_frmDevices_OnExtraConfigureClicked(int deviceId)
        {
            var device = m_CustomClientProgram.Devices.GetDeviceById(deviceId) as IHasExtraConfig;

            if (device != null)
            {
                device.ExtraConfigure();
            }
        }

        /// <summary>
        /// The cast yields null for a device that lacks IDriverTestable, and then the Test click
        /// does nothing.
        /// </summary>
        private void m_frmDevices_OnTestClicked(int deviceId)
        {
            var device = m_CustomClientProgram.Devices.GetDeviceById(deviceId) as IDriverTestable;

            if (device != null)
            {
                device.DeviceTest();
            }
        }

        #endregion

        /// <summary>
        /// Raised by the status form. It is the only shown route to the log, since the designer
        /// hides the Communication Log menu item.
        /// </summary>
        private void m_frmConnectionStatus_OnRequestLog()
        {
            ShowLog();
        }

        /// <summary>
        /// Must be async void to match the status form's parameterless event. The repair runs
        /// without the caller waiting for it.
        /// </summary>
        private async void m_frmConnectionStatus_OnRequestRepair()
        {
            await RepairConnectionAsync();
        }

        /// <summary>
        /// Sent messages go to the log with outgoing set to true, while received ones pass false.
        /// </summary>
        private async Task Communicator_OnMessageSentAsync(object? sender, Message message)
        {
            this.UpdateUIInvoke(message, true);

            await Task.CompletedTask;
        }

        private async Task Communicator_OnMessageReceivedAsync(object? sender, Message message)
        {
            this.UpdateUIInvoke(message, false);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Also wired to the tray icon's DoubleClick in InitializeComponent.
        /// </summary>
        private void connectionStatusToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            this.ShowConnectionStatus();
        }

        /// <summary>
        /// The designer sets this item's Visible to false, so it is not shown in the menu as built.
        /// </summary>
        private void communicationLogToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            this.ShowLog();
        }

        /// <summary>
        /// Marshals the call onto the UI thread with BeginInvoke and calls itself again there, so
        /// UpdateUI always runs on the UI thread.
        /// </summary>
        private void UpdateUIInvoke(Message message, bool outgoing)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(() =>
                {
                    this.UpdateUIInvoke(message, outgoing);
                });

                return;
            }

            // Reached only on the UI thread, either directly or from the queued re-call.
            UpdateUI(message, outgoing);
        }

        private void UpdateUI(Message message, bool outgoing)
        {
            // Messages are only recorded once SetupUI has created the log form; the message events
            // are attached in SetupUI, so this order holds.
            m_frmCommunicationLog.AddMessage(message, outgoing);
        }

        /// <summary>
        /// Enabled only by startupBackgroundService_OnEndAsync. After its one effective run it
        /// stops itself, so the notices below appear once.
        /// </summary>
        private void timerPulse_Tick(object? sender, EventArgs e)
        {
            // The tick may come before the program exists. In that case the timer keeps running
            // and checks again on the next tick.
            if (null != m_CustomClientProgram)
            {
                timerPulse.Stop();
                timerPulse.Enabled = false;

                // Both the user setting and the last update check must be true for the update
                // notice to appear.
                if (Settings.AutoUpdateWarnUserOnStartup && UpdaterService.UpdateAvailableLastChecked)
                {
                    NotifyInfoMessage(string.Empty, "A new version of Device Manager is available");
                }

                // An empty ConnectTo list means no client has connected yet, so the user is told
                // the tool is waiting.
                if (m_CustomClientProgram.Communicator.CommunicatorStatus.ConnectTo.Count() == 0)
                {
                    NotifyInfoMessage(string.Empty, "Waiting for connections...");
                }

                // Each non-production endpoint gets its own warning. The environment name is
                // upper-cased for emphasis.
                if (SharedUtilities.IsUrlNonProduction(AppConfiguration.TorradorDevicesApiUrl, out var envName))
                {
                    NotifyInfoMessage(string.Empty, $"WARNING: Device Manager is connected to '{envName.ToUpper()}' environment");
                }

                if (SharedUtilities.IsUrlNonProduction(AppConfiguration.TorradorAutoUpdateUrl, out var envNameAutoUpdate))
                {
                    NotifyInfoMessage(string.Empty, $"WARNING: Auto update is connected to '{envNameAutoUpdate.ToUpper()}' environment");
                }
            }
        }

        /// <summary>
        /// Any balloon click opens the status form, whichever notice was shown.
        /// </summary>
        private void notifyIconTray_BalloonTipClicked(object? sender, EventArgs e)
        {
            ShowConnectionStatus();
        }

        /// <summary>
        /// The Exit menu item cancels token refresh and ends the application.
        /// </summary>
        private void exitToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            QuitApplication();
        }

        /// <summary>
        /// The menu item is disabled while IsReparing is true, through UpdateRepairingMenuItem.
        /// </summary>
        private async void repairToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            await RepairConnectionAsync();
        }

        /// <summary>
        /// Does nothing before SetupUI has created the devices form.
        /// </summary>
        private void devicesToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            if (m_frmDevices != null)
            {
                m_frmDevices.Show();
            }
        }

        /// <summary>
        /// Shows the hidden log form and raises it above other windows. The form is reused rather
        /// than recreated.
        /// </summary>
        private void ShowLog()
        {
            m_frmCommunicationLog.Visible = true;
            m_frmCommunicationLog.BringToFront();
        }

        /// <summary>
        /// Does nothing before SetupUI has created the status form. This covers a double-click or
        /// balloon click during startup.
        /// </summary>
        private void ShowConnectionStatus()
        {
            if (m_frmConnectionStatus != null)
            {
                m_frmConnectionStatus.Visible = true;
                m_frmConnectionStatus.BringToFront();
            }
        }

        /// <summary>
        /// Cancels the token refresh loop before exiting so the background service stops with the
        /// process.
        /// </summary>
        private void QuitApplication()
        {
            // The source is still null if the app quits from the registration check, before
            // SetupTokenRefreshServiceAsync has run.
            if (_refreshTokenCancellationTokenSource != null)
            {
                _refreshTokenCancellationTokenSource.Cancel();
            }

            Application.Exit();
        }

        /// <summary>
        /// The repairing flag is always cleared in finally, so a failed shutdown or relink still
        /// re-enables the Repair menu item through OnSetRepairing.
        /// </summary>
        private async Task RepairConnectionAsync()
        {
            // The flag goes on first so the menu item disables before shutdown begins. Shutdown
            // runs before InitLinkAsync, so the link is rebuilt from a closed state.
            try
            {
                await m_CustomClientProgram.Communicator.CommunicatorStatus.SetIsReparingAsync(true);

                await m_CustomClientProgram.Communicator.ShutDownAsync();

                await m_CustomClientProgram.Communicator.InitLinkAsync();
            }
            finally
            {
                await m_CustomClientProgram.Communicator.CommunicatorStatus.SetIsReparingAsync(false);
            }
        }

        /// <summary>
        /// Returns true only when a stored registration exists, the token refresh succeeds and the
        /// device reports as active. Otherwise it either runs registration or, for API errors other
        /// than 401/403, shows an error and returns false.
        /// </summary>
        private async Task<bool> CheckForRegistrationAsync()
        {
            // Posted through UpdateProgressInvoke, so it is safe to call even if the first
            // activation resumes off the UI thread.
            this.UpdateProgressInvoke("Checking device registration...");

            // Check if exists already in our prefs
            var registration = _torradorDeviceService.GetRegisterationInfo();

            // A missing or unregistered record goes straight to the dialog without contacting the
            // service.
            if (registration == null || !registration.IsRegistered)
            {
                return RegisterDevice("Your device requires registration in Device Manager.");
            }

            try
            {
                this.UpdateProgressInvoke("Updating device registration...");

                // A refresh failure is sorted by status. For example, a 401 or 403 reopens
                // registration with the server's message, while a 500 with an error body shows the
                // message box and returns false, which quits the app.
                await _torradorDeviceService.RefreshTokenAsync();
            }
            catch (ApiException<ApiErrorResponse> ae) when (ae.StatusCode == (int)System.Net.HttpStatusCode.Unauthorized || ae.StatusCode == (int)System.Net.HttpStatusCode.Forbidden)
            {
                return RegisterDevice(ae.Result.Message);
            }
            catch (ApiException<ApiErrorResponse> ae)
            {
                MessageBox.Show(
                    string.Format(DeviceManagerStrings.Startup_Device_RefreshError_WithStatusCode, ae.StatusCode, ae.Result.Message),
                    DeviceManagerStrings.Startup_Device_RefreshError_Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                return false;
            }
            catch (ApiException ae)
            {
                MessageBox.Show(
                    string.Format(DeviceManagerStrings.Startup_Device_RefreshError_WithStatusCode, ae.StatusCode, ae.Message),
                    DeviceManagerStrings.Startup_Device_RefreshError_Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                return false;
            }
            catch (Exception e)
            {
                // Any non-API failure, such as one raised before a response arrives, falls back to
                // registration with the error text placed in the startup message.
                return RegisterDevice(string.Format(DeviceManagerStrings.Startup_Device_RefreshError, e.Message));
            }

            try
            {
                // The active check runs only after a successful token refresh. An inactive device,
                // or a failed check, sends the user back to registration.
                bool active = await _torradorDeviceService.IsDeviceActiveAsync();

                if (!active)
                { 
                    return RegisterDevice(DeviceManagerStrings.Startup_Device_ActiveCheckFailure);
                }
            }
            catch (Exception e)
            {
                // The log entry includes the API URL, so failures can be matched to the configured
                // environment.
                SharedUtilities.AddToLogFile($"Error CheckForRegisteration - active check failure {e.Message} {e.StackTrace} {AppConfiguration.TorradorDevicesApiUrl}");
                return RegisterDevice(DeviceManagerStrings.Startup_Device_ActiveCheckFailure);
            }

            // Reached only when the record exists, the refresh succeeded and the device reported
            // as active.
            return true;
        }

        /// <summary>
        /// Shows the registration dialog modally. Only DialogResult.OK counts as a successful
        /// registration.
        /// </summary>
        private bool RegisterDevice(string errorMessage)
        {
            // Updates the splash status text before the modal dialog opens.
            UpdateProgressInvoke("Register new device...");

            // The using block disposes the dialog once ShowDialog returns.
            using (var regForm = new frmDeviceRegistration())
            {
                regForm.Initialize(_torradorDeviceService, errorMessage, true);

                var result = regForm.ShowDialog();

                // Cancel, closing the window or any result other than OK gives false, which ends
                // the application in FrmMain_Activated.
                return result == DialogResult.OK;
            }
        }

        /// <summary>
        /// Runs last in the startup sequence, after the program has been started.
        /// </summary>
        private async Task SetupTokenRefreshServiceAsync()
        {
            // Created before the service starts, so once this line runs QuitApplication can always
            // cancel the refresh loop.
            _refreshTokenCancellationTokenSource = new CancellationTokenSource();

            _refreshTokenBackgroundService = new RefreshTokenBackgroundService(_torradorDeviceService);
            _refreshTokenBackgroundService.OnError += RefreshTokenBackgroundService_OnErrorAsync;
            await _refreshTokenBackgroundService.StartAsync(_refreshTokenCancellationTokenSource.Token);
        }

        /// <summary>
        /// Refresh failures appear only as a balloon and are not written to the log file.
        /// </summary>
        private Task RefreshTokenBackgroundService_OnErrorAsync(object? sender, string args)
        {
            ShowErrorTooltipInvoke("Device registration", args, ToolTipIcon.Error);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same marshalling pattern as the other Invoke helpers: it posts to the UI thread and
        /// returns at once when called from elsewhere.
        /// </summary>
        private void UpdateProgressInvoke(string msg)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(() =>
                {
                    this.UpdateProgress(msg);
                });

                return;
            }

            UpdateProgress(msg);
        }

        private void UpdateProgress(string msg)
        {
            this.MajorProgress = msg;
        }

        /// <summary>
        /// Does nothing when the device is not registered. Gates are only fetched when the browser
        /// connection is enabled, and only the first gate-capable device receives the list.
        /// </summary>
        private async Task ProcessGatesAsync()
        {
            // Read again here rather than taken from the registration check. An unregistered
            // record skips gate processing completely.
            var registration = _torradorDeviceService.GetRegisterationInfo();

            if (registration == null || !registration.IsRegistered)
            {
                return;
            }

            // When the browser connection is off, no gate list is fetched and the gate device
            // receives nothing.
            if (_torradorDeviceService.BrowserConnectionEnabled)
            {
                // WorkstationLocationGuid is read with .Value, so a registered record is expected
                // to carry a location.
                var gates = await _torradorDeviceService.GetGatesAsync(registration.WorkstationLocationGuid.Value);

                // See if we actually have a gate enabled in our list of devices

                Device gateDevice = _devices.FirstOrDefault(d => d is ISupportsGateOpening);

                if (gateDevice != null)
                {
                    ISupportsGateOpening gateOpening = gateDevice as ISupportsGateOpening;

                    if (gateOpening != null)
                    {
                        // The list is mapped from service models to GateItem. An empty result
                        // still reaches the device as an empty list.
                        gateOpening.ProcessGateList(MapGates(gates));
                    }
                }
            }
        }

        /// <summary>
        /// Gate numbers are turned into strings for GateItem. For example, gate 3 becomes "3" and
        /// IsExitGate is carried over unchanged.
        /// </summary>
        private List<GateItem> MapGates(IEnumerable<GateModel> gates)
        {
            // Builds the list in the order the service returned the gates.
            var result = new List<GateItem>();

            foreach(var gate in gates)
            {
                result.Add(new GateItem()
                {
                    GateNumber = Convert.ToString(gate.GateNumber),
                    IsExit = gate.IsExitGate
                });
            }

            return result;
        }

        /// <summary>
        /// Posts to the UI thread when needed, because OnSetRepairing may be raised from the repair
        /// task.
        /// </summary>
        private void UpdateRepairingMenuItemInvoke()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(() =>
                {
                    this.UpdateRepairingMenuItem();
                });

                return;
            }

            UpdateRepairingMenuItem();
        }

        private void UpdateRepairingMenuItem()
        {
            // Disabled while a repair is in progress, so repeated clicks cannot start overlapping
            // shutdown and relink cycles.
            repairToolStripMenuItem.Enabled = !m_CustomClientProgram.Communicator.CommunicatorStatus.IsReparing;
        }

        /// <summary>
        /// Posts to the UI thread when needed. Program notices can be raised from communication
        /// threads.
        /// </summary>
        private void NotifyInfoMessageInvoke(string title, string message)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(() =>
                {
                    NotifyInfoMessage(title, message);
                });

                return;
            }

            NotifyInfoMessage(title, message);
        }

        /// <summary>
        /// Returns early when the form is disposed, because a BeginInvoke queued from a background
        /// event can run after the form has closed.
        /// </summary>
        private void NotifyInfoMessage(string title, string message)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // A null title becomes empty, while the message is passed through unchanged.
            notifyIconTray.BalloonTipTitle = title ?? string.Empty;
            notifyIconTray.BalloonTipText = message;
            notifyIconTray.BalloonTipIcon = ToolTipIcon.Info;
            notifyIconTray.ShowBalloonTip(AUTO_CLOSE);
        }

        /// <summary>
        /// Callable from any thread; it re-posts itself onto the UI thread before touching the
        /// icon.
        /// </summary>
        private void UpdateTrayIconInvoke()
        {
            // Posts a re-call of itself, so the check runs again on the UI thread before
            // UpdateTrayIcon.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(() =>
                {
                    this.UpdateTrayIconInvoke();
                });

                return;
            }

            UpdateTrayIcon();
        }

        /// <summary>
        /// Icon states: connected when any client is in ConnectTo; issues for a WebSocket link
        /// whose hub is not Connected; disconnected in every other case.
        /// </summary>
        private void UpdateTrayIcon()
        {
            if (this.IsDisposed)
            {
                return;
            }
            
            // Any entry in ConnectTo wins, whatever the hub state. With two clients listed and the
            // hub Disconnected, the icon still shows connected.
            if (m_CustomClientProgram.Communicator.CommunicatorStatus.ConnectTo.Count() > 0)
            {
                notifyIconTray.Icon = Icons.StatusConnected;
            }
            else
            {
                // No one trying to connect to us, is it configuration problem? If it's webscoket
                //both ends are configurable

                if (m_CustomClientProgram.Communicator.CommunicatorStatus.CommunicatorType == EnumCommunicatorType.WebSocket)
                {
                    // Only a WebSocket link can report a hub state, so other communicator types
                    // with no clients always show disconnected.
                    if (m_CustomClientProgram.Communicator.CommunicatorStatus.ConnectionStatus != HubConnectionStatus.Connected)
                    {
                        notifyIconTray.Icon = Icons.StatusIssues;
                        return;
                    }
                }

                notifyIconTray.Icon = Icons.StatusDisconnected;
            }
        }

        /// <summary>
        /// Builds the splash panel and the tray menu. The tray icon is visible from construction,
        /// while the pulse timer stays disabled until startup ends.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.notifyIconTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.connectionStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.communicationLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.repairToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.devicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerPulse = new System.Windows.Forms.Timer(this.components);
            this.pnlStartup = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblMajorProgress = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblCustomClient = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.contextMenuStrip1.SuspendLayout();
            this.pnlStartup.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // notifyIconTray
            // 
            this.notifyIconTray.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIconTray.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIconTray.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconTray.Icon")));
            this.notifyIconTray.Text = "NorroBex";
            this.notifyIconTray.Visible = true;
            this.notifyIconTray.BalloonTipClicked += new System.EventHandler(this.notifyIconTray_BalloonTipClicked);
            this.notifyIconTray.DoubleClick += new System.EventHandler(this.connectionStatusToolStripMenuItem_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectionStatusToolStripMenuItem,
            this.communicationLogToolStripMenuItem,
            this.repairToolStripMenuItem,
            this.toolStripMenuItem1,
            this.devicesToolStripMenuItem,
            this.toolStripMenuItem2,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(194, 126);
            // 
            // connectionStatusToolStripMenuItem
            // 
            this.connectionStatusToolStripMenuItem.Name = "connectionStatusToolStripMenuItem";
            this.connectionStatusToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.connectionStatusToolStripMenuItem.Text = "Connection Status...";
            this.connectionStatusToolStripMenuItem.Click += new System.EventHandler(this.connectionStatusToolStripMenuItem_Click);
            // 
            // communicationLogToolStripMenuItem
            // 
            this.communicationLogToolStripMenuItem.Name = "communicationLogToolStripMenuItem";
            this.communicationLogToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.communicationLogToolStripMenuItem.Text = "Communication Log...";
            this.communicationLogToolStripMenuItem.Visible = false;
            this.communicationLogToolStripMenuItem.Click += new System.EventHandler(this.communicationLogToolStripMenuItem_Click);
            // 
            // repairToolStripMenuItem
            // 
            this.repairToolStripMenuItem.Name = "repairToolStripMenuItem";
            this.repairToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.repairToolStripMenuItem.Text = "&Repair";
            this.repairToolStripMenuItem.Click += new System.EventHandler(this.repairToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(190, 6);
            // 
            // devicesToolStripMenuItem
            // 
            this.devicesToolStripMenuItem.Name = "devicesToolStripMenuItem";
            this.devicesToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.devicesToolStripMenuItem.Text = "&Devices...";
            this.devicesToolStripMenuItem.Click += new System.EventHandler(this.devicesToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(190, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // timerPulse
            // 
            this.timerPulse.Interval = 1000;
            this.timerPulse.Tick += new System.EventHandler(this.timerPulse_Tick);
            // 
            // pnlStartup
            // 
            this.pnlStartup.Controls.Add(this.panel1);
            this.pnlStartup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlStartup.Location = new System.Drawing.Point(0, 0);
            this.pnlStartup.Name = "pnlStartup";
            this.pnlStartup.Size = new System.Drawing.Size(347, 172);
            this.pnlStartup.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.lblVersion);
            this.panel1.Controls.Add(this.lblCustomClient);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(347, 172);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(95, 136, 201);
            this.panel2.Controls.Add(this.progressBar1);
            this.panel2.Controls.Add(this.lblMajorProgress);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 119);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(345, 51);
            this.panel2.TabIndex = 3;
            // 
            // progressBar1
            // 
            this.progressBar1.ForeColor = System.Drawing.Color.White;
            this.progressBar1.Location = new System.Drawing.Point(7, 27);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(420, 11);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 5;
            this.progressBar1.Value = 50;
            // 
            // lblMajorProgress
            // 
            this.lblMajorProgress.AutoSize = true;
            this.lblMajorProgress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMajorProgress.ForeColor = System.Drawing.Color.White;
            this.lblMajorProgress.Location = new System.Drawing.Point(8, 11);
            this.lblMajorProgress.Name = "lblMajorProgress";
            this.lblMajorProgress.Size = new System.Drawing.Size(108, 13);
            this.lblMajorProgress.TabIndex = 3;
            this.lblMajorProgress.Text = "<MajorProgress>";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(8, 97);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(61, 15);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.Text = "<Version>";
            // 
            // lblCustomClient
            // 
            this.lblCustomClient.AutoSize = true;
            this.lblCustomClient.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCustomClient.Location = new System.Drawing.Point(7, 74);
            this.lblCustomClient.Name = "lblCustomClient";
            this.lblCustomClient.Size = new System.Drawing.Size(161, 23);
            this.lblCustomClient.TabIndex = 1;
            this.lblCustomClient.Text = "Device Manager";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(60, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(212, 62);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(347, 172);
            this.ControlBox = false;
            this.Controls.Add(this.pnlStartup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmMain";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmMain";
            this.contextMenuStrip1.ResumeLayout(false);
            this.pnlStartup.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The designer container is disposed first, and then the tray icon is disposed directly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // Mono's NotifyIcon(IContainer) does not join the container; left undisposed, the
                // tray icon's finalizer holds up the end of the process.
                notifyIconTray.Dispose();
            }
            // Runs in every case, including a finalizer call where disposing is false.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Owns the tray icon, the context menu and the timer, so disposing it releases those
        /// components.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The app's only visible entry point once startup hides the form. It carries the context
        /// menu and every balloon tip.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIconTray;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem connectionStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem communicationLogToolStripMenuItem;
        /// <summary>
        /// One-second timer that is enabled once startup ends and stops itself on its first tick
        /// that finds the program set.
        /// </summary>
        private System.Windows.Forms.Timer timerPulse;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        /// <summary>
        /// Visibility depends on the communicator type, and enabled state follows IsReparing.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem repairToolStripMenuItem;
        private ToolStripMenuItem devicesToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private Panel pnlStartup;
        private Panel panel1;
        private Panel panel2;
        private ProgressBar progressBar1;
        /// <summary>
        /// Backing control for the MajorProgress property.
        /// </summary>
        private Label lblMajorProgress;
        private Label lblVersion;
        private Label lblCustomClient;
        private PictureBox pictureBox1;

        /// <summary>
        /// Starts true and is cleared by the first Activated event, so the startup sequence runs
        /// once per form.
        /// </summary>
        private bool _firstActivate = true;
    }
}
