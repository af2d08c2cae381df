using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverReceiptPrinter : ReceiptPrinter, IDriver
    {
        public void DeviceInitialize()
        {
        }

        public void DeviceTerminate()
        {
        }
    }
}
