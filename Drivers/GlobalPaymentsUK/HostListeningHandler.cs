/*
 * Event handler signature for host listening; shares HostInfoEventArgs with HostStoppedHandler.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public delegate void HostListeningHandler(object sender, HostInfoEventArgs args);
}
