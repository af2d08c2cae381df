/*
 * Event handler signature raised with ClientConnectionEventArgs when a client connects.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public delegate void ClientConnectedHandler(object sender, ClientConnectionEventArgs args);
}
