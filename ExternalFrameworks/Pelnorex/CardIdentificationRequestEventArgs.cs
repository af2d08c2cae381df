using System;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  /// <summary>
  /// Carries the data for a card authorization request; answer it with the same RequestId.
  /// </summary>
  public class CardIdentificationRequestEventArgs : EventArgs {
    public string CardNo { get; set; }
    public string DeviceId { get; set; }
    public Guid RequestId { get; set; }
    public bool LockerInUse { get; set; }
    public string AntennaNumber { get; set; }
  }
}
