/*
 * Sale or refund, Sale being zero and thus the default.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public enum GlobalPaymentsUKPaymentMode
  {
    Sale = 0,
    Refund = 1
  }
}
