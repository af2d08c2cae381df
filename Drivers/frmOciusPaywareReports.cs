/*
 * Shows a small always-on-top window that runs one command through the communicator and reports
 * its progress. When the window is shown, it subscribes to the communicator's status and
 * transaction events and opens a status connection. The first Ready status sends the stored
 * command over a transaction connection. A later Ready, one of the listed failure statuses, or a
 * socket error starts a two-second timer that closes the window. Initialize must run before the
 * form is shown, because OnShown and TriggerCloseMe use the communicator and timer it sets.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Torrador.DeviceManager.Shared.Extensions;
using Timer = System.Windows.Forms.Timer;

namespace Torrador.DeviceManager.Drivers;

public class frmOciusPaywareReports : Form
{
    private IContainer components;

    private Label lblDL1;

    private Label lblDL2;

    /// <summary>
    /// Set only by CloseMe, so that OnFormClosing lets the program's own close through while still
    /// cancelling a user close.
    /// </summary>
    private bool _closeMe;

    private string _command = "";

    public OciusPaywareCommunicator _ociusPaywareCommunicator;

    private Timer _closeMeTimer;

    /// <summary>
    /// Separates the first Ready status, which sends the command, from any later Ready, which is
    /// taken as completion.
    /// </summary>
    private bool _requestSent;

    public frmOciusPaywareReports()
    {
        InitializeComponent();
    }

    public void Initialize(
        OciusPaywareCommunicator ociusPaywareCommunicator,
        string command)
    {
        // The 2000 ms delay keeps the final message on screen for two seconds before the window
        // closes.
        _closeMeTimer = new Timer()
        {
            Interval = 2000,
            Enabled = false
        };

        _closeMeTimer.Tick += _closeMeTimer_Tick;

        _command = command;

        _ociusPaywareCommunicator = ociusPaywareCommunicator;
    }

    private void _closeMeTimer_Tick(object sender, EventArgs e)
    {
        // Disabling the timer first makes each trigger fire only one tick.
        _closeMeTimer.Enabled = false;
        CloseMe();
    }

    private void _ociusPaywareCommunicator_OnTxnSocketError(object sender, OciusPaywareTxnSocketErrorEventArgs e)
    {
        InvokeIfRequired(this, () =>
        {
            lblDL1.Text = "ERROR";
            lblDL2.Text = e.Message;
            TriggerCloseMe();
        });
    }

    private void _ociusPaywareCommunicator_OnStatusSocketError(object sender, OciusPaywareStatusSocketErrorEventArgs e)
    {
        InvokeIfRequired(this, () =>
        {
            lblDL1.Text = "ERROR";
            lblDL2.Text = e.Message;
            TriggerCloseMe();
        });
    }

    private void _ociusPaywareCommunicator_OnTxnMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
    {
        InvokeIfRequired(this, () => { lblDL2.Text = e.StatusDescription; });
    }

    private void _ociusPaywareCommunicator_OnStatusMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
    {
        // Uses the appliance's screen message when it has data; otherwise it falls back to the
        // status description.
        InvokeIfRequired(this, () => { lblDL2.Text = e.ScreenMessage.ContainsData() ? e.ScreenMessage : e.StatusDescription; });

        if (e.StatusCode == StatusCodes.Ready)
        {
            if (!_requestSent)
            {
                _requestSent = true;
                _ociusPaywareCommunicator.TxnConnect(_command);
            }
            else
            {
                TriggerCloseMe();
            }
        }
        else if (e.StatusCode == StatusCodes.ServerConnectionFailed)
        {
            // A lost server connection does not close the window; it asks the communicator to
            // reconnect and waits for further statuses.
            _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReconnectToServer, "");
        }
        else if (e.StatusCode == StatusCodes.LoginRequired ||
                 e.StatusCode == StatusCodes.SubmittingOfflineTxns ||
                 e.StatusCode == StatusCodes.ServerError ||
                 e.StatusCode == StatusCodes.ServiceNotAllowed)
        {
            InvokeIfRequired(this, () => { lblDL2.Text = e.StatusDescription; });
            TriggerCloseMe();
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        base.OnFormClosed(e);
        // Detaching the handlers stops the communicator from calling into this form after it has
        // closed.
        _ociusPaywareCommunicator.OnStatusMessageRecieved -= _ociusPaywareCommunicator_OnStatusMessageRecieved;
        _ociusPaywareCommunicator.OnTxnMessageRecieved -= _ociusPaywareCommunicator_OnTxnMessageRecieved;
        _ociusPaywareCommunicator.OnStatusSocketError -= _ociusPaywareCommunicator_OnStatusSocketError;
        _ociusPaywareCommunicator.OnTxnSocketError -= _ociusPaywareCommunicator_OnTxnSocketError;
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);

        // Blocks user attempts to close the window, such as Alt+F4, until CloseMe has set
        // _closeMe. Other close reasons are not blocked.
        if (e.CloseReason == CloseReason.UserClosing && !_closeMe)
        {
            e.Cancel = true;
        }
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        TopMost = true;
        lblDL1.Text = "PROCESSING";
        lblDL2.Text = "Please wait...";

        // Processes pending window messages so the new label text is painted before the connection
        // work begins.
        Application.DoEvents();
        Application.DoEvents();
        Application.DoEvents();

        // Handlers are attached here rather than in Initialize and are removed again in
        // OnFormClosed.
        _ociusPaywareCommunicator.OnStatusMessageRecieved += _ociusPaywareCommunicator_OnStatusMessageRecieved;
        _ociusPaywareCommunicator.OnTxnMessageRecieved += _ociusPaywareCommunicator_OnTxnMessageRecieved;

        _ociusPaywareCommunicator.OnStatusSocketError += _ociusPaywareCommunicator_OnStatusSocketError;
        _ociusPaywareCommunicator.OnTxnSocketError += _ociusPaywareCommunicator_OnTxnSocketError;

        try
        {
            // open a status connection to the appliance
            _ociusPaywareCommunicator.StatusSocketConnect();
        }
        catch (Exception ex)
        {
            InvokeIfRequired(this, () => { lblDL2.Text = ex.Message; });
            TriggerCloseMe();
        }
    }

    private void DisplayMessage(string message)
    {
        InvokeIfRequired(this, () => { lblDL1.Text = message; });
    }

    private void TriggerCloseMe()
    {
        // Closing is deferred to the timer tick, so the current message stays visible for the
        // timer interval.
        InvokeIfRequired(this, () => { _closeMeTimer.Enabled = true; });
    }

    private void CloseMe()
    {
        InvokeIfRequired(this, () =>
        {
            _closeMe = true;
            Close();
        });
    }

    /// <summary>
    /// Invoke blocks the calling thread until the action has run on the control's UI thread.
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

    public void Cleanup()
    {
        _ociusPaywareCommunicator.StatusSocketDisconnect();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Both labels dock to the top; lblDL1 is added last, so it docks first and sits above lblDL2.
    /// </summary>
    private void InitializeComponent()
    {
        lblDL1 = new Label();
        lblDL2 = new Label();
        SuspendLayout();
        lblDL1.Dock = DockStyle.Top;
        lblDL1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblDL1.Location = new Point(6, 6);
        lblDL1.Margin = new Padding(4, 0, 4, 0);
        lblDL1.Name = "lblDL1";
        lblDL1.Size = new Size(656, 29);
        lblDL1.TabIndex = 0;
        lblDL1.Text = "PRINTING";
        lblDL1.TextAlign = ContentAlignment.MiddleCenter;
        lblDL2.Dock = DockStyle.Top;
        lblDL2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblDL2.Location = new Point(6, 35);
        lblDL2.Margin = new Padding(4, 0, 4, 0);
        lblDL2.Name = "lblDL2";
        lblDL2.Size = new Size(656, 29);
        lblDL2.TabIndex = 1;
        lblDL2.Text = "Please wait...";
        lblDL2.TextAlign = ContentAlignment.MiddleCenter;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(668, 150);
        ControlBox = false;
        Controls.Add(lblDL2);
        Controls.Add(lblDL1);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Margin = new Padding(4, 3, 4, 3);
        MaximizeBox = false;
        Name = "frmOciusPaywareReports";
        Padding = new Padding(6);
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "PDQ - Waiting...";
        ResumeLayout(false);
    }
}
