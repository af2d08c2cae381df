using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands;
using System;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  public class GenericResponseEventArgs : EventArgs {
    /// <summary>
    /// Wraps the response returned for an add-device request.
    /// </summary>
    public GenericResponseEventArgs(GenericResponse res) {
      Response = res;
    }
    public GenericResponse Response { get; set; }
  }
}
