/*
 * Camera device whose photo events and RequestPhoto are virtual and empty here, so it does nothing
 * unless overridden; its friendly name comes from Strings.
 */
namespace Torrador.DeviceManager.Devices
{
	public class PhotoSelector : Device, IProvidesPhotos
	{
		public PhotoSelector()
		{
			this.DeviceName = "Camera";
			this.DeviceDriver = "PhotoSelector";
		}

		public virtual event PhotoReceivedHandler OnPhotoReceived;

		public virtual event PhotoCancelledHandler OnPhotoCancelled;
		public virtual event PhotoErrorHandler OnPhotoError;

		#region IProvidesPhotos Members

		public virtual void RequestPhoto(int width, int height)
		{

		}

		#endregion

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_PHOTOSELECTOR;
		}
	}
}
