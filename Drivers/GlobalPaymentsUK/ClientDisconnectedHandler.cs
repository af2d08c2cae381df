/*
 * Event handler signature for client disconnection; shares ClientConnectionEventArgs with the
 * connect handler.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public delegate void ClientDisconnectedHandler(object sender, ClientConnectionEventArgs args);
}
