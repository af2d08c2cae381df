/*
 * Wraps a small progress form so callers can drive its bar range, bar value and two text lines
 * through properties. The designer's placeholder label text is cleared on construction. Each text
 * change forces an immediate repaint.
 */
namespace Torrador.DeviceManager.UI;

public partial class frmProgress : System.Windows.Forms.Form
{
    #region Constructors

    public frmProgress()
    {
        InitializeComponent();

        this.lblMainText.Text = "";
        this.lblSubText.Text = "";
    }

    #endregion

    #region Properties

    public int Minimum
    {
        get => this.progressBar1.Minimum;
        set => this.progressBar1.Minimum = value;
    }

    public int Maximum
    {
        get => this.progressBar1.Maximum;
        set => this.progressBar1.Maximum = value;
    }

    public int ProgressValue
    {
        get => this.progressBar1.Value;
        // ProgressBar throws when the value lies outside Minimum..Maximum, so callers set the
        // range before the value.
        set => this.progressBar1.Value = value;
    }

    public string MainText
    {
        get => this.lblMainText.Text;

        set
        {
            this.lblMainText.Text = value;
            // Refresh repaints synchronously, so the new text appears even while the UI thread is
            // busy and not pumping messages.
            this.Refresh();
        }
    }

    public string SubText
    {
        get => this.lblSubText.Text;

        set
        {
            this.lblSubText.Text = value;
            this.Refresh();
        }
    }

    #endregion

    #region Methods

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null)) this.components.Dispose();

        base.Dispose(disposing);
    }

    #endregion
}
