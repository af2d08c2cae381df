using System;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  /// <summary>
  /// Raised for a CR_CardDetectedNotification.
  /// </summary>
  public class CardDetectedEventArgs : EventArgs {
    public string DeviceId { get; set; }
    public string CardNo { get; set; }
  }
}
