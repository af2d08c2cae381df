/*
 * Exception type carrying only a message, adding no fields beyond Exception.
 */
namespace Torrador.DeviceManager.Drivers.Exceptions
{
  using System;

  public class DriverInitialisationFailure : Exception
  {
    public DriverInitialisationFailure(string message) : base(message) { }
  }
}
