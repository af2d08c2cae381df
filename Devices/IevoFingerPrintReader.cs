namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Fingerprint reader reached over IP that reports matches as barcodes; RequestBarcodeScan is
	/// a virtual no-op for a subclass.
	/// </summary>
	public class IevoFingerPrintReader : Device, IProvidesBarcodes
	{
		private string m_IpAddress = string.Empty;
		private int m_IpPort;
		private string m_Logfile = string.Empty;
		/// <summary>
		/// The scanner numbers are kept as strings, so leading zeros and non-digit values survive
		/// as configured.
		/// </summary>
		private string m_ScannerNumber1 = string.Empty;
		private string m_ScannerNumber2 = string.Empty;

		/// <summary>
		/// The display name and the driver name both start as the class name.
		/// </summary>
		public IevoFingerPrintReader()
		{
			this.DeviceName = "IevoFingerPrintReader";
			this.DeviceDriver = "IevoFingerPrintReader";
		}

		public string IpAddress
		{
			get { return m_IpAddress; }
			set { m_IpAddress = value; }
		}

		public int IpPort
		{
			get { return m_IpPort; }
			set { m_IpPort = value; }
		}

		public string Logfile
		{
			get { return m_Logfile; }
			set { m_Logfile = value; }
		}

		public string ScannerNumber1
		{
			get { return m_ScannerNumber1; }
			set { m_ScannerNumber1 = value; }
		}

		public string ScannerNumber2
		{
			get { return m_ScannerNumber2; }
			set { m_ScannerNumber2 = value; }
		}

		#region IProvidesBarcodes Members

		public virtual event BarcodeReceivedHandler OnBarcodeReceived;

		public virtual event BarcodeErrorHandler OnBarcodeError;

		/// <summary>
		/// This does nothing, so no barcode or error event follows unless a subclass overrides it.
		/// </summary>
		public virtual void RequestBarcodeScan()
		{
		}

		#endregion
	}
}
