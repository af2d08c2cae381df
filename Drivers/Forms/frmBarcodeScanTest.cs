/*
 * A small Windows Forms test dialog that stands in for device input. One button raises
 * OnScanBarcode with the typed barcode and gate number. The other raises OnOpenGate with the gate
 * number. Either button then closes the dialog with an OK result. Callers subscribe to the events
 * before showing the dialog, may prefill the gate through InitializeMe, and can disable either
 * button.
 */
namespace Torrador.DeviceManager.Drivers.Forms
{
    public partial class frmBarcodeScanTest : Form
    {
        /// <summary>
        /// 
        /// </summary>
        public event EventHandler<String> OnOpenGate;

        /// <summary>
        /// 
        /// </summary>
        public event EventHandler<Tuple<String, String>> OnScanBarcode;

        /// <summary>
        /// 
        /// </summary>
        public frmBarcodeScanTest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="gate"></param>
        public void InitializeMe(String gate)
        {
            txtGateNo.Text = gate;
        }

        /// <summary>
        /// 
        /// </summary>
        public String GateNo
        {
            get {
                return this.txtGateNo.Text;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public String Barcode
        {
            get
            {
                return this.txtBarcode.Text;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBarcodeTest_Click(object sender, EventArgs e)
        {
            if(this.OnScanBarcode != null)
            {
                // The tuple carries the barcode as Item1 and the gate number as Item2, and
                // handlers run while the form is still open.
                this.OnScanBarcode.Invoke(this, new Tuple<string, string>(this.Barcode, this.GateNo));
            }

            // Close runs only after the handlers return, so an exception thrown by a handler
            // leaves the dialog open.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpenGateTest_Click(object sender, EventArgs e)
        {
            if(this.OnOpenGate != null)
            {
                this.OnOpenGate.Invoke(this, this.GateNo);
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// 
        /// </summary>
        public void HideOpenGateTest()
        {
            // The button is disabled rather than hidden, so it stays visible but cannot be
            // clicked.
            this.btnOpenGateTest.Enabled = false;
        }

        /// <summary>
        /// 
        /// </summary>
        public void HideScanTest()
        {
            // Same as HideOpenGateTest, but for the barcode button: it stays on screen and only
            // the click is blocked.
            this.btnBarcodeTest.Enabled = false;
        }
    }
}
