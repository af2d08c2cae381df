/*
 * Configuration for a barcode reader on a named port. It holds a terminating character, an
 * inter-character timeout, start and end sentinels, a scanner number with its separator, and a
 * member-number flag. It is marked IMultiDevice, and its scan method and events are virtual and
 * empty here.
 */
namespace Torrador.DeviceManager.Devices
{
	public class SerialPortBarcodeReader : Device, IProvidesBarcodes, IMultiDevice
	{
		private bool m_IsMemberNo = false;
		private string m_TerminatingCharacter = "\r";
		/// <summary>
		/// Milliseconds to wait for more characters before a read ends; 200 unless set.
		/// </summary>
		private int m_MaxTimeBetweenChars = 200;
		/// <summary>
		/// The string settings start empty rather than null, and IsMemberNo starts false, until
		/// configuration sets them.
		/// </summary>
		private string m_PortName = string.Empty;
		private string m_SerialPortStartSentinel = string.Empty;
		private string m_SerialPortEndSentinel = string.Empty;
		private string m_SerialPortScannerNumberSeparator = string.Empty;
		private string m_SerialPortScannerNumber = string.Empty;

		public SerialPortBarcodeReader()
		{
			this.DeviceName = "BarcodeScanner";
			this.DeviceDriver = "SerialPort";
		}

		public virtual event BarcodeReceivedHandler OnBarcodeReceived;

		public virtual event BarcodeErrorHandler OnBarcodeError;

		public virtual void RequestBarcodeScan()
		{
		}

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_SERIALPORTBARCODEREADER;
		}

		public string PortName
		{
			get { return m_PortName; }
			set { m_PortName = value; }
		}
		public string TerminatingCharacter
		{
			get { return m_TerminatingCharacter; }
			set
			{
				// Same escape handling as KeyboardWedge: the literal text backslash-n becomes a
				// line feed and backslash-r a carriage return. Any other value, a real control
				// character included, is stored unchanged.
				if (value == "\\n") { value = "\n"; }
				if (value == "\\r") { value = "\r"; }
				m_TerminatingCharacter = value;
			}
		}
		public int MaxTimeBetweenChars
		{
			get { return m_MaxTimeBetweenChars; }
			set { m_MaxTimeBetweenChars = value; }
		}

		public string SerialPortStartSentinel
		{
			get { return m_SerialPortStartSentinel; }
			set { m_SerialPortStartSentinel = value; }
		}

		public string SerialPortEndSentinel
		{
			get { return m_SerialPortEndSentinel; }
			set { m_SerialPortEndSentinel = value; }
		}

		public string ScannerNumberSeparator
		{
			// The public names drop the SerialPort prefix the fields carry: ScannerNumberSeparator
			// and ScannerNumber map to m_SerialPortScannerNumberSeparator and
			// m_SerialPortScannerNumber.
			get { return m_SerialPortScannerNumberSeparator; }
			set { m_SerialPortScannerNumberSeparator = value; }
		}

		public string ScannerNumber
		{
			get { return m_SerialPortScannerNumber; }
			set { m_SerialPortScannerNumber = value; }
		}

		public bool IsMemberNo
		{
			get { return m_IsMemberNo; }
			set { m_IsMemberNo = value; }
		}

	}
}
