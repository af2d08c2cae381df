/*
 * Base of the device exception types in this namespace: a plain Exception subclass with only
 * parameterless and message constructors.
 */
using System;

namespace Torrador.DeviceManager.Devices.Exceptions
{
	public class DeviceHandlingException : Exception
	{
		public DeviceHandlingException() : base() { }
		public DeviceHandlingException(string message) : base(message) { }
	}
}
