/*
 * Event handler signature delivering GlobalPaymentsUKReceiptReadyEventArgs once a receipt is
 * ready.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public delegate void GlobalPaymentsUKReceiptReadyHandler(object sender, GlobalPaymentsUKReceiptReadyEventArgs e);
}
