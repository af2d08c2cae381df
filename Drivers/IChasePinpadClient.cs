/*
 * Client contract exposing Connect and sending payment request data as a string.
 */
namespace Torrador.DeviceManager.Drivers
{
  public interface IChasePinpadClient
  {
    void SendPaymentRequest(string data);

    void Connect();
  }
}
