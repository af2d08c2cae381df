/*
 * Internal codes classifying pinpad frames and link events, with E_NONE as zero, the default
 * value.
 */
namespace Torrador.DeviceManager.Drivers
{
  internal enum ChasePinpadMessageType
  {
    E_NONE = 0,
    E_ERRORFRAME = 1,
    E_FRAGMENT = 2,
    E_CORRECTFRAME = 3,
    E_HEARTBEAT = 4,
    E_NACK = 5,
    E_ACK = 6,
    E_TO_ACK = 7,
    E_RETRY_RESP_TO = 8,
    E_HB_ABSCENCE = 9,
    E_NO_ACK = 10
  }
}
