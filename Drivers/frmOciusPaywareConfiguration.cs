/*
 * Lets an operator send fixed commands to the payment driver from buttons. Each Click handler
 * passes a constant command string, ended with a carriage return and line feed by buildCommand, to
 * the driver's RequestCustomCommand. The driver reference comes in through
 * SetOciusPaywareCommunicator after construction, so that call has to happen before any button is
 * clicked, because no handler checks for null.
 */
using System;
using System.Windows.Forms;

namespace Torrador.DeviceManager.Drivers
{
    public partial class frmOciusPaywareConfiguration:Form
    {
        /// <summary>
        /// Set only by SetOciusPaywareCommunicator.
        /// </summary>
        private OciusPaywareCommunicator _ociusPaywareCommunicator;
        private DriverOciusPayware _driverOciusPayware;

        public frmOciusPaywareConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both references are stored as given and replace any earlier ones, so calling this again
        /// retargets every button.
        /// </summary>
        public void SetOciusPaywareCommunicator(OciusPaywareCommunicator ociusPaywareCommunicator,DriverOciusPayware driverOciusPayware)
        {
            _ociusPaywareCommunicator=ociusPaywareCommunicator;
            _driverOciusPayware=driverOciusPayware;
        }

        #region Print Receipts
        private void btnReprintCustomerCopy_Click(object sender,EventArgs e)
        {
            // Reprints use the same REP prefix as the reports below and differ only in the number
            // after the comma, so REP,101 reaches the driver as "REP,101\r\n".
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,101"));
        }

        private void btnReprintMerchantCopy_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,102"));
        }
        #endregion

        #region Additional Commands
        private void btnSubmitOfflineTransactions_Click(object sender,EventArgs e)
        {
            // The command ends at the comma with no argument, and buildCommand turns it into
            // "OLS,\r\n".
            _driverOciusPayware.RequestCustomCommand(buildCommand("OLS,"));
        }
        #endregion

        #region Reports
        /// <summary>
        /// Each report handler sends REP with the number tied to its button. The numbers do not
        /// follow button order: Session sends 202 while Live Store sends 201.
        /// </summary>
        private void btnReportsZ_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,1"));
        }

        private void btnReportsX_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,2"));
        }

        private void btnReportsTxn_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,3"));
        }

        private void btnReportQ_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,5"));
        }

        private void btnReportsLastPrinted_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,10"));
        }

        private void btnReportsStoredOfflineTxn_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,11"));
        }

        private void btnReportsSession_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,202"));
        }

        private void btnReportsLiveStore_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,201"));
        }

        private void btnReportsSummarySettlement_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,203"));
        }

        private void btnReportsDetailedSettlement_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,204"));
        }

        private void btnReportsSystemInfo_Click(object sender,EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,103"));
        }
        #endregion

        #region Command Parameter Builder
        /// <summary>
        /// Appends CR LF and nothing else, with no trimming or checking, so a string that already
        /// ends in CR LF would get a second pair.
        /// </summary>
        private string buildCommand(string cmd)
        {
            return cmd+"\r\n";
        }
        #endregion

        /// <summary>
        /// Closing the form leaves the driver and communicator objects to their caller.
        /// </summary>
        private void btnClose_Click(object sender,EventArgs e)
        {
            Close();
        }
    }
}
