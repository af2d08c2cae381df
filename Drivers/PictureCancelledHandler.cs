/*
 * Event handler signature for a cancelled picture, taking only the sender.
 */
namespace Torrador.DeviceManager.Drivers
{
  public delegate void PictureCancelledHandler(object sender);
}
