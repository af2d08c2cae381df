using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  /// <summary>
  /// This class represents the device list changed event args.  This event is raised when and if any of the controller devices change.
  /// </summary>
  public class DevicesListChangedEventArgs : EventArgs {
    /// <summary>
    /// A snapshot of the device list at the time of the change; it is the same list that gets
    /// written to the config file.
    /// </summary>
    public IEnumerable<DeviceEntity> Devices { get; set; }
  }
}
