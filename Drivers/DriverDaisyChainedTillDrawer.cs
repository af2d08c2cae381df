using System.Linq;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.Extensions;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// SYSTEM:<br />
    /// Daisy Chained Till Drawer<br />
    /// <br />
    /// OVERVIEW:<br />
    /// This driver drives a till drawer using the <i>Other Device/Device Specific/Daisy Chained Till Drawer</i> permission, this 
    /// being a daisy-chained pulse from a printer connected to the Office PC.
    /// </summary>
    public class DriverDaisyChainedTillDrawer : Torrador.DeviceManager.Devices.DaisyChainedTillDrawer, Interfaces.IDriver, Interfaces.IDriverTestable
    {
        /// <summary>
        /// Initializes the device driver.
        /// </summary>
        public void DeviceInitialize()
        {

        }

        /// <summary>
        /// Terminates the device driver.
        /// </summary>
        public void DeviceTerminate()
        {

        }

        /// <summary>
        /// Runs a device test.
        /// </summary>
        public void DeviceTest()
        {
            // open the daisy-chained cash drawer
            OpenDrawer();
        }

        /// <summary>
        /// Opens the cash drawer using the daisy chained printer.
        /// This method is called by the till (usually when a transaction is raised), or can be called using the below:<br />
        /// <br />
        /// IDeviceCollection deviceCollection = (IDeviceCollection)GetService(typeof(IDeviceCollection));<br />
        /// Device device = deviceCollection.GetDeviceByName("[device name]");<br />
        /// ((ICashDrawer)device).OpenCashDrawer();
        /// </summary>
        public override void OpenDrawer()
        {
            // get the device we're daisy-chained from
            int parentDeviceId = ParentDeviceId;

            // get a reference to that device
            Torrador.DeviceManager.Devices.ReceiptPrinter receiptPrinter = (Torrador.DeviceManager.Devices.ReceiptPrinter)DeviceCollection.GetDeviceById(parentDeviceId);

            // if that device is a printer in-process (RESXA30):<br />
            // send raw characters to the printer to drive the cash drawer (raw data mode)
            //
            // if that device is a printer out-of-process (RESX01):<br />
            // the printer driver will interegate the device instance local variable named "TillDrawerCode",
            // should this already have been determined and stored away (as a result of when the printer
            // device instance was first initialized)
            receiptPrinter.PrintText(receiptPrinter.TillDrawerCodeAscii);
        }

        /// <summary>
        /// Returns a device friendly name.<br />
        /// The device profile makes this core feature mandatory and is for user reference when viewing alerts and alert history.
        /// </summary>
        /// <returns>The device friendly name.</returns>
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_TILLDRAWER_DAISYCHAINED;
        }

        /// <summary>
        /// Returns a more detailed device friendly name.<br />
        /// The device profile makes this core feature mandatory and is for user reference when viewing alerts and alert history.
        /// </summary>
        /// <returns>The detailed device friendlyname.</returns>
        public override string GetDeviceDetails()
        {
            // The details show the parent printer's device id, so alerts identify which printer
            // the drawer pulse goes through.
            return Strings.DETAILS_TILLDRAWER_DAISYCHAINED.Format(ParentDeviceId.ToString());
        }
    }
}
