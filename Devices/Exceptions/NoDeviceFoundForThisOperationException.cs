/*
 * A DeviceHandlingException subtype with no added state; only its type sets it apart from its
 * sibling exceptions.
 */
namespace Torrador.DeviceManager.Devices.Exceptions
{
	public class NoDeviceFoundForThisOperationException : DeviceHandlingException
	{
		public NoDeviceFoundForThisOperationException() : base() { }
		public NoDeviceFoundForThisOperationException(string message) : base(message) { }
	}
}
