/*
 * Plain struct holding a driver's index, name and description together.
 */
namespace Torrador.DeviceManager.Drivers
{
  public struct AVIDriver
  {
    public int DriverIndex;
    public string DriverName;
    public string DriverDescription;
  }
}
