using System;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  /// <summary>
  /// Carries progress text for each timed startup step.
  /// </summary>
  public class InitializationStepEventArgs : EventArgs {
    public string Message { get; set; }
  }
}
