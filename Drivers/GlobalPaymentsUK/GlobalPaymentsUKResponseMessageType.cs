/*
 * Categories of response message; PaymentFinalization is zero, hence the default value.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public enum GlobalPaymentsUKResponseMessageType
  {
    PaymentFinalization = 0,
    PaymentProgress = 1,
    Broadcast = 2,
    Receipt = 3,
    Reversal = 4,
    Command = 5
  }
}
