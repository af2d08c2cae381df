namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// DirectShow camera settings; RequestPhoto is a virtual no-op for a subclass.
	/// </summary>
	public class DirectShow : Device, IProvidesPhotos
	{
		private int m_VideoDeviceNumber;
		private int m_ResolutionWidth;
		private int m_ResolutionHeight;
		private short m_VideoBitsPerPixel;

		public DirectShow()
		{
			this.DeviceName = "Camera";
			this.DeviceDriver = "DirectShow";
		}

		public int VideoDeviceNumber
		{
			get { return m_VideoDeviceNumber; }
			set { m_VideoDeviceNumber = value; }
		}

		public int ResolutionWidth
		{
			get { return m_ResolutionWidth; }
			set { m_ResolutionWidth = value; }
		}

		public int ResolutionHeight
		{
			get { return m_ResolutionHeight; }
			set { m_ResolutionHeight = value; }
		}

		/// <summary>
		/// A 16-bit value, as the configuration loader parses it with Convert.ToInt16.
		/// </summary>
		public short VideoBitsPerPixel
		{
			get { return m_VideoBitsPerPixel; }
			set { m_VideoBitsPerPixel = value; }
		}

		#region IProvidesPhotos Members

		public virtual event PhotoReceivedHandler OnPhotoReceived;

		public virtual event PhotoCancelledHandler OnPhotoCancelled;

		public virtual event PhotoErrorHandler OnPhotoError;

		public virtual void RequestPhoto(int width, int height)
		{
		}

		#endregion
	}
}
