/*
 * Acts as a print device that writes each print job as a text file into the configured directory.
 * DeviceInitialize checks that directory and disables the driver if it is unset or missing. Once
 * disabled, Print only raises a notify message. Errors while writing are reported the same way
 * rather than thrown.
 */
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.Extensions;
using System;
using System.IO;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverBarTender : Devices.BarTender, IDriver, IDriverTestable, ISupportsNotifyMessage
    {
        #region Events

        public event NotifyUserMessageHandler OnNotifyMessage;

        #endregion

        #region Members

        /// <summary>
        /// Test page sent by DeviceTest: a CSV header line and one data row.
        /// </summary>
        private string _testPrint = @"inventoryname,startdate,starttime,duration" + Environment.NewLine + "abc,10-Dec-2018,11:00PM,60";

        private bool _disabled;

        #endregion

        #region Implemented Methods

        public void DeviceInitialize()
        {
            // Directory here is the inherited setting. The existence check below needs the full
            // System.IO name because this member hides that class.
            if (!StringExtensions.ContainsData(Directory))
            {
                // Set before throwing so later prints report the driver as disabled; nothing in
                // this class clears it.
                _disabled = true;
                throw new DriverInitialisationFailure("There is no directory configured to write the files.");
            }


            if (!System.IO.Directory.Exists(Directory))
            {
                _disabled = true;
                throw new DriverInitialisationFailure(string.Format("Directory '{0}' does not exist.", Directory));
            }
        }

        public void DeviceTerminate()
        {

        }

        public override string ToFriendlyName()
        {
            return "Bar Tender";
        }

        public override string GetDeviceDetails()
        {
            return "Bar Tender";
        }

        public void DeviceTest()
        {
            Print(_testPrint);
        }

        #endregion

        #region Methods

        public override void Print(string text)
        {
            try
            {
                // Each job gets a new GUID in its file name, so repeated prints never overwrite
                // each other.
                if (_disabled)
                    NotifyMessage("Bar Tender", "Printing is disabled");
                else
                    File.WriteAllText(Path.Combine(Directory, string.Format("Print_{0}.txt", Guid.NewGuid())), text);
            }
            catch (Exception e)
            {
                NotifyMessage("Bar Tender", string.Format("Error printing {0}", e.Message));
            }
        }

        private void NotifyMessage(string title, string message)
        {
            OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs(title, message));
        }

        #endregion
    }
}
