/*
 * Fixed-size, topmost progress dialog whose properties forward directly to one progress bar and
 * two labels. Set the range before the value, because a ProgressBar value outside Minimum to
 * Maximum is rejected.
 */
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers.Forms
{
    public partial class frmProgress : Form
    {
        #region Constructor
        public frmProgress()
        {
            InitializeComponent();

            // Clears the placeholder texts set by InitializeComponent, which must run first
            // because it creates the labels.
            lblMainText.Text = "";
            lblSubText.Text = "";
        }


        #endregion

        #region Public Attributes
        public int Minimum
        {
            set
            {
                progressBar1.Minimum = value;
            }
            get
            {
                return progressBar1.Minimum;
            }
        }

        public int Maximum
        {
            set { progressBar1.Maximum = value; }
            get { return progressBar1.Maximum; }
        }

        public int ProgressValue
        {
            set { progressBar1.Value = value; }
            get { return progressBar1.Value; }
        }

        public string MainText
        {
            set
            {
                lblMainText.Text = value;
                // Refresh repaints immediately, so text changes appear even while the calling
                // thread is busy.
                Refresh();
            }
            get { return lblMainText.Text; }
        }

        public string SubText
        {
            set
            {
                lblSubText.Text = value;
                Refresh();
            }
            get { return lblSubText.Text; }
        }
        #endregion
    }
}
