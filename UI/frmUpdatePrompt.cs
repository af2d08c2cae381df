/*
 * Asks the user whether to install an update now. Each button records the choice in InstallNow and
 * closes the form, so the caller reads InstallNow after the form has closed. If the form closes
 * any other way, the value stays false.
 */
using System;
using System.Windows.Forms;

namespace Torrador.DeviceManager.UI;

public partial class frmUpdatePrompt : Form
{
    #region Constructors

    public frmUpdatePrompt()
        => InitializeComponent();

    #endregion

    #region Properties

    public bool InstallNow { get; set; } = false; 

    #endregion

    #region Methods

    private void btnInstallNow_Click(object sender, EventArgs e)
    {
        this.InstallNow = true;
        this.Close();
    }

    private void btnLater_Click(object sender, EventArgs e)
    {
        this.InstallNow = false;
        this.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();

        base.Dispose(disposing);
    }

    #endregion
}
