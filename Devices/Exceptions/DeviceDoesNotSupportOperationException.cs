/*
 * A DeviceHandlingException subtype with no added state, so catching the base type also catches
 * it.
 */
namespace Torrador.DeviceManager.Devices.Exceptions
{
	public class DeviceDoesNotSupportOperationException : DeviceHandlingException
	{
		public DeviceDoesNotSupportOperationException() : base() { }
		public DeviceDoesNotSupportOperationException(string message) : base(message) { }
	}
}
