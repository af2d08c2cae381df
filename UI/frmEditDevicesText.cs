/*
 * Shows the devices file as raw text for direct editing. Configure loads the file into the text
 * box and must run before the form is shown. OK validates the text with
 * SharedUtilities.ValidateXML, writes it back over the same file and exits the application;
 * invalid text is reported and nothing is written.
 */
using System;
using System.Windows.Forms;

using Torrador.DeviceManager.Shared;
using System.IO;

namespace Torrador.DeviceManager.UI
{
    public partial class frmEditDevicesText : Form
    {
        public frmEditDevicesText()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the whole file at once; an absent file raises an exception from File.OpenRead.
        /// </summary>
        public void Configure()
        {
            String fileName = SharedUtilities.GetDevicesFileName();

            String deviceText = "";
            using (FileStream inFile = File.OpenRead(fileName))
            {
                using (StreamReader inStream = new StreamReader(inFile))
                {
                    deviceText = inStream.ReadToEnd();

                    inStream.Close();
                    inFile.Close();
                }
            }

            txtDevicesXML.Text = deviceText;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The OK button has DialogResult None, so the form stays open when validation fails.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            String deviceFileName = SharedUtilities.GetDevicesFileName();
            string fileText = txtDevicesXML.Text;
            String validationError = SharedUtilities.ValidateXML( fileText);
            if ( !String.IsNullOrEmpty( validationError))
            {
                MessageBox.Show("An error occured while validating XML. Cannot continue." + Environment.NewLine + validationError, "Invalid XML");
                return;
            }

            File.WriteAllText(deviceFileName, fileText);
            MessageBox.Show("New settings saved successfully. Application will now exit. Please start the application for new settings to take effect", "Settings Saved");

            // Set so that the caller sees OK if ShowDialog returns before the exit takes effect.
            this.DialogResult = DialogResult.OK;
            Application.Exit();
        }
    }
}
