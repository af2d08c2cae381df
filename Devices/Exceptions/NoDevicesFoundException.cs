/*
 * Another DeviceHandlingException subtype with no added state, told apart from the others only by
 * its type.
 */
namespace Torrador.DeviceManager.Devices.Exceptions
{
	public class NoDevicesFoundException : DeviceHandlingException
	{
		public NoDevicesFoundException() : base() { }
		public NoDevicesFoundException(string message) : base(message) { }
	}
}
