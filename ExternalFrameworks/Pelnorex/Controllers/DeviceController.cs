/*
 * Holds the current device list, replaces it wholesale when a device list arrives, and announces
 * each replacement with the request id that produced it.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    public class DeviceController
    {
        private List<DeviceEntity> _devices;

        public IEnumerable<DeviceEntity> Devices
        {
            get { return _devices; }
        }

        public event DevicesChangedHandler DevicesChanged;

        /// <summary>
        /// Covers only the clear and refill; Devices hands out the live list, its readers take no
        /// lock, and DevicesChanged is raised after the lock is released.
        /// </summary>
        object thisLock = new object();

        public DeviceController()
        {
            _devices = new List<DeviceEntity>();
        }

        public void ClearAndAddDevices(List<DeviceEntity> devices, Guid requestId)
        {
            lock (thisLock)
            {
                _devices.Clear();

                foreach (DeviceEntity device in devices)
                {
                    _devices.Add(device);
                }
            }

            OnDevicesChanged(requestId);
        }

        private void OnDevicesChanged(Guid requestId)
        {
            if (DevicesChanged != null)
                DevicesChanged(requestId);
        }

        /// <summary>
        /// Searches the sequence passed in, not the stored list; ids compare ordinally and
        /// case-sensitively, the first match wins, and null means no match.
        /// </summary>
        public DeviceEntity GetDevice(IEnumerable<DeviceEntity> devices, string deviceId)
        {
            DeviceEntity returnDevice = null;

            foreach (DeviceEntity device in devices)
            {
                if (device.DeviceId == deviceId)
                {
                    returnDevice = device;
                    break;
                }
            }

            return returnDevice;
        }

        public delegate void DevicesChangedHandler(Guid requestId);
    }
}
