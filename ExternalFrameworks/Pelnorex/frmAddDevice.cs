/*
 * Collects a device type, id, IP address and port, checks them against the client's known devices,
 * and sends an add-device request through the client. Initialize must be called after
 * construction: it stores the client, fills the type list and subscribes to the client's response
 * event, which OnClosing removes again. Clicking Add validates the input, disables the button and
 * sends a request tagged with a new Guid. The response handler shows the outcome and closes the
 * dialog. Choosing a type turns the IP and port boxes on or off.
 */
using System.ComponentModel;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex
{
   public partial class frmAddDevice : Form
   {
      private PelnorexClient _pelnorexClient;
      private Guid _requestId;

      public frmAddDevice()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Must run before the form closes, because OnClosing unsubscribes through the stored client.
      /// Setting SelectedIndex to 0 raises SelectedIndexChanged, so the boxes start enabled for
      /// GATAccess.
      /// </summary>
      public void Initialize(PelnorexClient client)
      {
         _pelnorexClient = client;
         cmbDeviceType.Items.Clear();
         cmbDeviceType.Items.Add(ManagedDeviceType.GATAccess);
         cmbDeviceType.Items.Add(ManagedDeviceType.GATWriter6000F);
         cmbDeviceType.Items.Add(ManagedDeviceType.GATReturn);
         cmbDeviceType.SelectedIndex = 0;

         _pelnorexClient.AddDeviceResponse += _client_AddDeviceResponse;
      }

      private void _client_AddDeviceResponse(object sender, GenericResponseEventArgs args)
      {
         // The client may raise this event off the UI thread. Invoke runs the handler again on the
         // UI thread, and the return stops the body from also running here.
         if (InvokeRequired)
         {
            Invoke(_client_AddDeviceResponse, this, args);
            return;
         }

         if (args.Response.RequestStatus.Successful)
            MessageBox.Show("Device added successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
         else
            MessageBox.Show("Failed:" + args.Response.RequestStatus.ResultText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

         // OK is set for both success and failure, so the caller cannot tell the outcome from
         // DialogResult.
         DialogResult = DialogResult.OK;
         Close();
      }

      protected override void OnClosing(CancelEventArgs e)
      {
         base.OnClosing(e);
         // Unsubscribing keeps a late response from reaching a closed form.
         _pelnorexClient.AddDeviceResponse -= _client_AddDeviceResponse;

      }

      private void btnAddDevice_Click(object sender, EventArgs e)
      {
         if (!validateDevice())
            return;

         var deviceType = (ManagedDeviceType)cmbDeviceType.SelectedItem;
         var serial = txtUniqueId.Text;
         var ipAddress = txtIPAddress.Text;
         // The port box is validated only for types that need a port; for the writer, whose box is
         // disabled, a number left there (such as the default "8000") is sent, otherwise 0.
         int port;
         int.TryParse(txtPort.Text, out port);
         _requestId = Guid.NewGuid();
         // The button stays disabled until the response closes the form, so only one request goes
         // out.
         btnAddDevice.Enabled = false;
         _pelnorexClient.SendAddDeviceRequest(_requestId, serial, deviceType, ipAddress, port);
      }

      /// <summary>
      /// Runs the checks in order, and the first failure shows its message and returns false. For
      /// example, a GATWriter6000F with id "A1" and empty IP and port boxes skips the IP, port and
      /// duplicate-IP checks, so only the required id and a duplicate id can fail it.
      /// </summary>
      private bool validateDevice()
      {
         var deviceType = (ManagedDeviceType)cmbDeviceType.SelectedItem;
         var uniqueId = txtUniqueId.Text;
         var ipAddress = txtIPAddress.Text;
         var port = txtPort.Text;

         if (isEmpty(uniqueId))
         {
            failValidation("Device Id is required.");
            return false;
         }

         if (ipAddressRequired(deviceType) && isEmpty(ipAddress))
         {
            failValidation("Ip Address is required.");
            return false;
         }

         if (portRequired(deviceType) && isEmpty(port))
         {
            failValidation("Port number is required");
            return false;
         }

         int portNumber;
         if (portRequired(deviceType) && !int.TryParse(port, out portNumber))
         {
            failValidation("Port number must be numeric.");
            return false;
         }

         if (Utils.GetDeviceById(_pelnorexClient.Devices, uniqueId) != null)
         {
            failValidation("A device with this Id already exists.");
            return false;
         }

         // The lookup runs for every type, but its result only counts when the type needs an IP.
         var deviceByIP = Utils.GetDeviceByIpAddress(_pelnorexClient.Devices, ipAddress);
         if (ipAddressRequired(deviceType) && deviceByIP != null)
         {
            failValidation("A device with this IP Address already exists.");
            return false;
         }

         return true;
      }

      private bool ipAddressRequired(ManagedDeviceType deviceType)
      {
         return deviceType == ManagedDeviceType.GATReturn
             || deviceType == ManagedDeviceType.GATAccess;
      }

      /// <summary>
      /// Same set as ipAddressRequired: only GATWriter6000F is exempt.
      /// </summary>
      private bool portRequired(ManagedDeviceType deviceType)
      {
         return deviceType == ManagedDeviceType.GATReturn
             || deviceType == ManagedDeviceType.GATAccess;
      }

      private bool isEmpty(string value)
      {
         // Trimming first makes a value of only spaces, such as "  ", count as empty.
         value = value.Trim();
         return string.IsNullOrEmpty(value);
      }

      private void failValidation(string errMsg)
      {
         MessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }


      private void btnCancel_Click(object sender, EventArgs e)
      {
         Close();
      }

      private void cmbDeviceType_SelectedIndexChanged(object sender, EventArgs e)
      {
         // Guards the moments when nothing is selected, such as after the list is cleared.
         if (cmbDeviceType.SelectedItem == null)
            return;

         var deviceType = (ManagedDeviceType)cmbDeviceType.SelectedItem;
         switch (deviceType)
         {
            case ManagedDeviceType.GATAccess:
            case ManagedDeviceType.GATReturn:
               txtIPAddress.Enabled = true;
               txtPort.Enabled = true;
               txtUniqueId.Enabled = true;
               break;
            case ManagedDeviceType.GATWriter6000F:
               txtIPAddress.Enabled = false;
               txtPort.Enabled = false;
               txtUniqueId.Enabled = true;
               break;

            default:
               throw new Exception("Selected Device Type is not supported");

         }
      }
   }


}
