/*
 * Event handler signature for a sent message; same RawMessageEventArgs as receiving.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public delegate void MessageSentHandler(object sender, RawMessageEventArgs args);
}
