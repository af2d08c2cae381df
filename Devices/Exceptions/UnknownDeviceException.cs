/*
 * A DeviceHandlingException subtype with no added state; a handler for the base type also catches
 * it.
 */
namespace Torrador.DeviceManager.Devices.Exceptions
{
	public class UnknownDeviceException : DeviceHandlingException
	{
		public UnknownDeviceException() : base() { }
		public UnknownDeviceException(string message) : base(message) { }
	}
}
