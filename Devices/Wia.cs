/*
 * Camera device with driver WIA whose photo events and RequestPhoto are virtual with empty bodies;
 * unlike PhotoSelector it does not override ToFriendlyName.
 */
namespace Torrador.DeviceManager.Devices
{
	public class Wia : Device, IProvidesPhotos
	{
		public virtual event PhotoReceivedHandler OnPhotoReceived;

		public virtual event PhotoCancelledHandler OnPhotoCancelled;
		public virtual event PhotoErrorHandler OnPhotoError;

		public Wia()
		{
			this.DeviceName = "Camera";
			this.DeviceDriver = "WIA";
		}

		#region IProvidesPhotos Members

		public virtual void RequestPhoto(int width, int height)
		{

		}
		#endregion
	}
}
