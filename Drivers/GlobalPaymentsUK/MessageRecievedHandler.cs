/*
 * Event handler signature for a received message, carrying it in RawMessageEventArgs.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public delegate void MessageRecievedHandler(object sender, RawMessageEventArgs args);
}
