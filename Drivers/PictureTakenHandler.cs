/*
 * Event handler signature passing the captured picture as a System.Drawing Image.
 */
using System.Drawing;

namespace Torrador.DeviceManager.Drivers
{
  public delegate void PictureTakenHandler(object sender, Image picture);
}
