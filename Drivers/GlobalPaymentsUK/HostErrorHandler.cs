/*
 * Event handler signature reporting a host error through HostErrorEventArgs.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{ 
  public delegate void HostErrorHandler(object sender, HostErrorEventArgs args);
}
