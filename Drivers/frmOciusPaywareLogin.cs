/*
 * Runs a pinpad login inside a small window. Initialize supplies a communicator and credentials;
 * showing the form subscribes to the communicator's events and opens its status socket. Status
 * codes on the status channel decide whether to send the login, ask for a manager PIN to replace
 * an unexpected login, reconnect, or close. _loginReqeustSent tells a first LoginRequired or Ready
 * status apart from one that arrives after the login was sent. Close paths set LoginSucess and
 * ErrorMessage for the caller and set _closeMe so the close is not blocked. Handlers may run off
 * the UI thread, so control updates go through InvokeIfRequired.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers;

public class frmOciusPaywareLogin : Form
{
    /// <summary>
    /// Set only in CloseWorker_DoWork, just before Close, so OnFormClosing can tell a close made by
    /// the code from one made by the user.
    /// </summary>
    private bool _closeMe;
    private string _userId;
    private string _password;
    /// <summary>
    /// False until the first LoginRequired or Ready status starts a login. After that, those same
    /// codes are read as the login's result.
    /// </summary>
    private bool _loginReqeustSent = false;

    public OciusPaywareCommunicator _ociusPaywareCommunicator;
    /// <summary>
    /// Read by the caller after the form closes; true on success or when the pinpad user was
    /// already logged in.
    /// </summary>
    public bool LoginSucess { get; private set; }
    public string ErrorMessage { get; private set; }

    private IContainer components;
    private Label lblDL1;
    private Label lblDL2;
    private Panel pnlUserInput;
    private TextBox txtInput;
    private Label lblManagerPin;
    private Button btnCancel;
    private Button btnReplaceAccount;

    public frmOciusPaywareLogin()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Must run before the form is shown, because OnShown uses the communicator without a null
    /// check. Results start as failure until a handler sets them.
    /// </summary>
    public void Initialize(OciusPaywareCommunicator ociusPaywareCommunicator, string userId, string password)
    {
        _userId = userId;
        _password = password;

        _ociusPaywareCommunicator = ociusPaywareCommunicator;

        LoginSucess = false;
        ErrorMessage = string.Empty;
    }

    private void _ociusPaywareCommunicator_OnTxnSocketError(object sender, OciusPaywareTxnSocketErrorEventArgs e)
    {
        CloseMeWithFlags(false, "Error", "Login Error:" + e.Message);
    }
    private void _ociusPaywareCommunicator_OnStatusSocketError(object sender, OciusPaywareStatusSocketErrorEventArgs e)
    {
        CloseMeWithFlags(false, "Error", "Login Error:" + e.Message);
    }


    /// <summary>
    /// Transaction-channel handler. A LoginSuccess here only records success and shows the message;
    /// closing is left to the status handler. An already-logged-in status closes the form at once.
    /// </summary>
    private void _ociusPaywareCommunicator_OnTxnMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
    {
        if (e.StatusCode == StatusCodes.LoginSuccess)
        {
            LoginSucess = true;
            DisplayMessage(e.ScreenMessage);
        }
        else if (e.StatusCode == StatusCodes.PedUserAlreadyLoggedIn)
        {
            LoginSucess = true;
            DisplayMessage(e.ScreenMessage);
            CloseMe();
        }
        else
        {
            LoginSucess = false;
            ErrorMessage = BuildErrorMessage(e);
            DisplayMessage(ErrorMessage);
        }
    }

    private void _ociusPaywareCommunicator_OnStatusMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
    {
        // The first LoginRequired starts the login on a worker. A second LoginRequired, after the
        // flag is set, means the credentials were rejected.
        if (e.StatusCode == StatusCodes.LoginRequired && !_loginReqeustSent)
        {
            // Start login process.
            _loginReqeustSent = true;
            BackgroundWorker loginWorker = new BackgroundWorker();
            loginWorker.DoWork += LoginWorker_DoWork;
            loginWorker.RunWorkerAsync(e);
        }
        else if (e.StatusCode == StatusCodes.LoginRequired && _loginReqeustSent)
        {
            // Login failed.
            CloseMeWithFlags(false, "Login Required", "Login Failed");
        }
        else if (e.StatusCode == StatusCodes.PedUserAlreadyLoggedIn)
        {
            // Pinpad user already loggedIn. 
            CloseMeWithFlags(true, e.ScreenMessage, "");
        }
        else if (e.StatusCode == StatusCodes.Ready && !_loginReqeustSent)
        {
            // Continue with task now.
            _loginReqeustSent = true;
            BackgroundWorker loginWorker = new BackgroundWorker();
            loginWorker.DoWork += LoginWorker_DoWork;
            loginWorker.RunWorkerAsync(e);
        }
        else if (e.StatusCode == StatusCodes.Ready && _loginReqeustSent)
        {
            // Login success.
            CloseMeWithFlags(true, "Success", "");
        }
        else if (e.StatusCode == StatusCodes.UnexpectedLogin)
        {
            // Start Replace Login Process
            BackgroundWorker replaceLoginWorker = new BackgroundWorker();
            replaceLoginWorker.DoWork += ReplaceLoginWorker_DoWork;
            replaceLoginWorker.RunWorkerAsync(e);
        }
        else if (e.StatusCode == StatusCodes.ServerConnectionFailed)
        {
            // networl down 
            _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReconnectToServer,"");
        }
        else
        {
            // All other error codes
            string msg = BuildErrorMessage(e);
            // BuildErrorMessage is both the shown text and ErrorMessage, so the caller sees what
            // the user saw.
            CloseMeWithFlags(false, msg, msg);
        }
    }

    private void ReplaceLoginWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        // DoWork runs off the UI thread, so the panel changes are marshalled back to the form's
        // thread.
        InvokeIfRequired(this, () =>
        {
            lblDL1.Text = "UNEXPECTED LOGIN";
            lblDL2.Text = "REPLACE LOGIN?";

            txtInput.BackColor = Color.White;
            pnlUserInput.Visible = true;
        });
    }

    /// <summary>
    /// BackgroundWorker runs this on a thread-pool thread, keeping the Login call off the UI thread
    /// and off the thread that raised the status event.
    /// </summary>
    private void LoginWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        DisplayMessage("Connected. Please wait...");
        // The flag was set by the status handler before this worker started, so a later
        // LoginRequired reads as a failed login and a later Ready reads as success, rather than
        // starting another login.

        _ociusPaywareCommunicator.Login(_userId, _password, "");

    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        base.OnFormClosed(e);

        // Undoes each subscription made in OnShown, so a communicator that outlives the form stops
        // calling into it.
        _ociusPaywareCommunicator.OnStatusMessageRecieved -= _ociusPaywareCommunicator_OnStatusMessageRecieved;
        _ociusPaywareCommunicator.OnTxnMessageRecieved -= _ociusPaywareCommunicator_OnTxnMessageRecieved;
        _ociusPaywareCommunicator.OnStatusSocketError -= _ociusPaywareCommunicator_OnStatusSocketError;
        _ociusPaywareCommunicator.OnTxnSocketError -= _ociusPaywareCommunicator_OnTxnSocketError;
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);

        // Only user closes are cancelled while _closeMe is false. Closes from code or for other
        // reasons, such as application exit, go through.
        if (e.CloseReason == CloseReason.UserClosing && !_closeMe)
        {
            e.Cancel = true;
            return;
        }
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        this.TopMost = true;

        // Reset UI
        lblDL1.Text = "LOGIN";
        lblDL2.Text = "Connecting...";
        // Pumps pending messages so "Connecting..." is painted before the handlers attach and the
        // connect call runs.
        Application.DoEvents();
        Application.DoEvents();
        Application.DoEvents();

        // Handlers attach before StatusSocketConnect, so statuses raised as soon as the socket
        // connects have a listener.
        _ociusPaywareCommunicator.OnStatusMessageRecieved += _ociusPaywareCommunicator_OnStatusMessageRecieved;
        _ociusPaywareCommunicator.OnTxnMessageRecieved += _ociusPaywareCommunicator_OnTxnMessageRecieved;
        _ociusPaywareCommunicator.OnStatusSocketError += _ociusPaywareCommunicator_OnStatusSocketError;
        _ociusPaywareCommunicator.OnTxnSocketError += _ociusPaywareCommunicator_OnTxnSocketError;

        // Connect to Server
        try
        {
            _ociusPaywareCommunicator.StatusSocketConnect();
        }
        catch (Exception ex)
        {
            // A failed connect closes the form with failure, and the exception text becomes
            // ErrorMessage.
            string msg = "Error connecting to Pinpad.Make sure it is turned on. Details: " + ex.Message;
            CloseMeWithFlags(false, msg, msg);
        }
    }

    private void DisplayMessage(string message)
    {
        InvokeIfRequired(this, () =>
        {
            lblDL1.Text = message;
        });
    }

    private void CloseMe()
    {
        InvokeIfRequired(this, () =>
        {
            // Close is deferred to a worker that invokes back, so it runs after the current
            // handler returns rather than inside it.
            var closeWorker = new BackgroundWorker();
            closeWorker.DoWork += CloseWorker_DoWork;
            closeWorker.RunWorkerAsync();
        });
    }

    private void CloseMeWithFlags(bool loginSuccess, string displayMessage, string errorMessage)
    {
        // Results are stored before CloseMe, so they are already set when the caller reads them
        // after the form closes.
        LoginSucess = loginSuccess;
        DisplayMessage(displayMessage);
        ErrorMessage = errorMessage;
        CloseMe();
    }

    private void CloseWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        InvokeIfRequired(this, () =>
        {
            _closeMe = true;
            Close();
        });
    }
    /// <summary>
    /// When called from another thread, Invoke blocks that thread until the action has run on the
    /// control's UI thread.
    /// </summary>
    public void InvokeIfRequired(Control control, MethodInvoker action)
    {
        if (control.InvokeRequired)
        { control.Invoke(action); }
        else
        { action.Invoke(); }
    }

    private string BuildErrorMessage(OciusPaywareStatusMessageArgs e)
    {
        // Example: with an empty ScreenMessage, a StatusDescription of "Bad" and a status code
        // whose value is 12, the result is "12:Bad". With both texts empty, the result is "Error".
        if (e.ScreenMessage.ContainsData())
        {
            return e.ScreenMessage;
        }
        else if (e.StatusDescription.ContainsData())
        {
            return Convert.ToInt32(e.StatusCode) + ":" + e.StatusDescription;
        }
        else
        {
            return "Error";
        }
    }

    /// <summary>
    /// Closing the form does not disconnect the socket; the caller disconnects it through this
    /// method.
    /// </summary>
    public void Cleanup()
    {
        _ociusPaywareCommunicator.StatusSocketDisconnect();
    }

    private void btnReplaceAccount_Click(object sender, EventArgs e)
    {
        // Empty input marks the box red and leaves the panel open without sending anything.
        if (!txtInput.Text.ContainsData())
        {
            txtInput.BackColor = Color.Red;
            return;
        }

        txtInput.BackColor = Color.White;
        pnlUserInput.Visible = false;
        lblDL2.Text = "WAIT..";
        _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReplaceAccount, txtInput.Text);
    }

    private void txtInput_KeyPress(object sender, KeyPressEventArgs e)
    {
        // Only digits and backspace reach the box as typed; MaxLength caps the PIN at 15
        // characters.
        if (char.IsDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
        {
            e.Handled = false;
        }
        else
        {
            e.Handled = true;
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        txtInput.BackColor = Color.White;
        pnlUserInput.Visible = false;
        // Hides the panel and tells the communicator not to replace the account; the form stays
        // open to await the next status.
        _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.CancelReplaceAccount, "");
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
    /// Designer layout. The PIN panel starts hidden, and ControlBox is false, so the window shows
    /// no close button.
    /// </summary>
    private void InitializeComponent()
    {
        lblDL1 = new Label();
        lblDL2 = new Label();
        pnlUserInput = new Panel();
        btnCancel = new Button();
        btnReplaceAccount = new Button();
        txtInput = new TextBox();
        lblManagerPin = new Label();
        pnlUserInput.SuspendLayout();
        SuspendLayout();
        // 
        // lblDL1
        // 
        lblDL1.Dock = DockStyle.Top;
        lblDL1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblDL1.Location = new Point(6, 6);
        lblDL1.Margin = new Padding(4, 0, 4, 0);
        lblDL1.Name = "lblDL1";
        lblDL1.Size = new Size(656, 29);
        lblDL1.TabIndex = 0;
        lblDL1.Text = "label1";
        lblDL1.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // lblDL2
        // 
        lblDL2.Dock = DockStyle.Top;
        lblDL2.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblDL2.Location = new Point(6, 35);
        lblDL2.Margin = new Padding(4, 0, 4, 0);
        lblDL2.Name = "lblDL2";
        lblDL2.Size = new Size(656, 29);
        lblDL2.TabIndex = 1;
        lblDL2.Text = "label1";
        lblDL2.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // pnlUserInput
        // 
        pnlUserInput.Controls.Add(btnCancel);
        pnlUserInput.Controls.Add(btnReplaceAccount);
        pnlUserInput.Controls.Add(txtInput);
        pnlUserInput.Controls.Add(lblManagerPin);
        pnlUserInput.Dock = DockStyle.Top;
        pnlUserInput.Location = new Point(6, 64);
        pnlUserInput.Margin = new Padding(4, 3, 4, 3);
        pnlUserInput.Name = "pnlUserInput";
        pnlUserInput.Size = new Size(656, 77);
        pnlUserInput.TabIndex = 6;
        pnlUserInput.Visible = false;
        // 
        // btnCancel
        // 
        btnCancel.Location = new Point(342, 36);
        btnCancel.Margin = new Padding(4, 3, 4, 3);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(108, 27);
        btnCancel.TabIndex = 5;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += btnCancel_Click;
        // 
        // btnReplaceAccount
        // 
        btnReplaceAccount.Location = new Point(183, 36);
        btnReplaceAccount.Margin = new Padding(4, 3, 4, 3);
        btnReplaceAccount.Name = "btnReplaceAccount";
        btnReplaceAccount.Size = new Size(152, 27);
        btnReplaceAccount.TabIndex = 4;
        btnReplaceAccount.Text = "Replace Account";
        btnReplaceAccount.UseVisualStyleBackColor = true;
        btnReplaceAccount.Click += btnReplaceAccount_Click;
        // 
        // txtInput
        // 
        txtInput.Location = new Point(307, 6);
        txtInput.Margin = new Padding(4, 3, 4, 3);
        txtInput.MaxLength = 15;
        txtInput.Name = "txtInput";
        txtInput.Size = new Size(130, 23);
        txtInput.TabIndex = 1;
        txtInput.KeyPress += txtInput_KeyPress;
        // 
        // lblManagerPin
        // 
        lblManagerPin.AutoSize = true;
        lblManagerPin.Location = new Point(226, 9);
        lblManagerPin.Margin = new Padding(4, 0, 4, 0);
        lblManagerPin.Name = "lblManagerPin";
        lblManagerPin.Size = new Size(77, 15);
        lblManagerPin.TabIndex = 0;
        lblManagerPin.Text = "Manager Pin:";
        // 
        // frmOciusPaywareLogin
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(668, 194);
        ControlBox = false;
        Controls.Add(pnlUserInput);
        Controls.Add(lblDL2);
        Controls.Add(lblDL1);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Margin = new Padding(4, 3, 4, 3);
        MaximizeBox = false;
        Name = "frmOciusPaywareLogin";
        Padding = new Padding(6, 6, 6, 6);
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "PDQ - Please wait...";
        pnlUserInput.ResumeLayout(false);
        pnlUserInput.PerformLayout();
        ResumeLayout(false);
    }
}
