/*
 * Stages of a payment in declared order, from Started to Finished.
 */
namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
  public enum GlobalPaymentsUKPaymentStep
  {
    Started = 0,
    SignatureVerifiction = 1,
    CardHolderCopyPrompt = 2,
    Finished = 3
  }
}
