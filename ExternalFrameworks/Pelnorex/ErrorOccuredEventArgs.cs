using System;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  /// <summary>
  /// Error text arrives with an "Error: " prefix already added.
  /// </summary>
  public class ErrorOccuredEventArgs : EventArgs {
    public string Error { get; set; }
  }
}
