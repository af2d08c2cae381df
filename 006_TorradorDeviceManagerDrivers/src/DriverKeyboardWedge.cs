using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverKeyboardWedge : KeyboardWedge, IDriver
    {
        public void Initialize()
        {
        }

        public void DeviceInitialize()
        {
        }

        public void DeviceTerminate()
        {
        }
    }
}
