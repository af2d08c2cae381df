using System;

namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Camera-based document scanner settings; ScanDocument is a virtual no-op for a subclass.
	/// </summary>
	public class DocumentScanner : Device, IScansDocument
	{
		/// <summary>
		/// These fields stay zero until the configuration sets them.
		/// </summary>
		private int m_VideoDeviceNumber;
		private int m_ResolutionWidth;
		private int m_ResolutionHeight;
		private short m_VideoBitsPerPixel;

		/// <summary>
		/// The display name and the driver name both start as the class name.
		/// </summary>
		public DocumentScanner()
		{
			this.DeviceName = "DocumentScanner";
			this.DeviceDriver = "DocumentScanner";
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

		#region IScansDocument Members

		public virtual event DocumentScannedHandler OnDocumentScanned;

		public virtual event DocumentScanCancelledHandler OnDocumentScanCancelled;

		public virtual event DocumentScanErrorHandler OnDocumentScanError;

		/// <summary>
		/// This does nothing, so no scanned, cancelled or error event follows a call. A subclass
		/// must override it to raise any of them.
		/// </summary>
		public virtual void ScanDocument(String uniqueScanId, String uploadUrl, String fileName, String mimeType, bool blackAndWhite, long minSizeBytes, long maxSizeBytes, String options)
		{
		}

		#endregion
	}
}
