/*
 * Event handler signature for host stopping, receiving the same HostInfoEventArgs type.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public delegate void HostStoppedHandler(object sender, HostInfoEventArgs args);
}
