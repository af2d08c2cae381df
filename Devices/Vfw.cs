/*
 * Camera configuration: a capture device number, an auto-reset flag, frame rate, capture
 * resolution, and viewfinder size and visibility. The photo events and RequestPhoto are virtual
 * and empty here.
 */
using System.Drawing;

namespace Torrador.DeviceManager.Devices
{
	public class Vfw : Device, IProvidesPhotos
	{
		const int DEFAULT_FRAMERATE = 25;

		private int m_VfwDeviceNumber;
		private bool m_AutoReset;

		private Size _resolution;
		private Size _viewfindersize;
		private int _framerate;
		private bool _displayViewFinder;

		public Vfw()
		{
			this.DeviceName = "Camera";
			this.DeviceDriver = "VFW";
		}

		public int VfwDeviceNumber
		{
			get { return m_VfwDeviceNumber; }
			set { m_VfwDeviceNumber = value; }
		}

		public bool AutoReset
		{
			get { return m_AutoReset; }
			set { m_AutoReset = value; }
		}

		public int FrameRate
		{
			get
			{
				// Zero is both the unset value and a value that can be set; either way the getter
				// returns DEFAULT_FRAMERATE. For example, after FrameRate = 0 it reads 25, while
				// any other value, negative included, is returned as stored.
				if (_framerate == 0)
				{
					return DEFAULT_FRAMERATE;
				}
				return _framerate;
			}
			set { _framerate = value; }
		}

		public int ResolutionWidth
		{
			// Size is a mutable struct held in a field, so setting Width or Height changes the
			// stored value in place; both dimensions start at 0 until set.
			get { return _resolution.Width; }
			set { _resolution.Width = value; }
		}

		public int ResolutionHeight
		{
			get { return _resolution.Height; }
			set { _resolution.Height = value; }
		}

		public int ViewFinderWidth
		{
			get { return _viewfindersize.Width; }
			set { _viewfindersize.Width = value; }
		}

		public int ViewFinderHeight
		{
			get { return _viewfindersize.Height; }
			set { _viewfindersize.Height = value; }
		}

		public bool DisplayViewFinder
		{
			get { return _displayViewFinder; }
			set { _displayViewFinder = value; }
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
