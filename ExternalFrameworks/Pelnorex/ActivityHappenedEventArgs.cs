using System;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  /// <summary>
  /// Carries the JSON text of a command sent or a notification received.
  /// </summary>
  public class ActivityHappenedEventArgs : EventArgs {
    public string Activity { get; set; }
    /// <summary>
    /// True for anything received from the remote side (commands and notifications), false for commands this client sent.
    /// </summary>
    public bool IsResponse { get; set; }
  }
}
