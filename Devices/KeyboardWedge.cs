/*
 * Holds the configuration of a barcode device: character and input masks, start and end sentinels,
 * a scanner number, a terminating character and a key-timing limit, each a field behind a plain
 * property. The events and RequestBarcodeScan are virtual and empty here, so scanning does nothing
 * unless a derived class overrides them.
 */
namespace Torrador.DeviceManager.Devices
{
	public class KeyboardWedge : Device, IProvidesBarcodes
	{
		/// <summary>
		/// The masks, sentinels and scanner number start as empty strings, not null, until a setter
		/// replaces them.
		/// </summary>
		private string m_CharacterMask = string.Empty;
		private string m_InputMask = string.Empty;
		private string m_TerminatingCharacter = "\r";
		private int m_MaxTimeBetweenKeys = 50;
		private string m_KeyboardWedgeStartSentinel = string.Empty;
		private string m_KeyboardWedgeEndSentinel = string.Empty;
		private string m_ScannerNumber = string.Empty;

		public KeyboardWedge()
		{
			this.DeviceName = "BarcodeScanner";
			this.DeviceDriver = "KeyboardWedge";
		}

		public virtual event BarcodeReceivedHandler OnBarcodeReceived;

		public virtual event BarcodeErrorHandler OnBarcodeError;

		public virtual void RequestBarcodeScan()
		{
		}

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_KEYBOARDWEDGE;
		}

		public string CharacterMask
		{
			get { return m_CharacterMask; }
			set { m_CharacterMask = value; }
		}
		public string InputMask
		{
			get { return m_InputMask; }
			set { m_InputMask = value; }
		}
		public string TerminatingCharacter
		{
			get { return m_TerminatingCharacter; }
			set
			{
				// Configuration text may hold the two-character escapes backslash-n or
				// backslash-r; only these two are turned into a real line feed or carriage return.
				// Example: backslash followed by r is stored as one carriage-return character,
				// while backslash-t is stored unchanged as two characters.
				if (value == "\\n") { value = "\n"; }
				if (value == "\\r") { value = "\r"; }
				m_TerminatingCharacter = value;
			}
		}
		/// <summary>
		/// Longest gap in milliseconds between the keys of one scan; 50 unless set.
		/// </summary>
		public int MaxTimeBetweenKeys
		{
			get { return m_MaxTimeBetweenKeys; }
			set { m_MaxTimeBetweenKeys = value; }
		}

		public string KeyboardWedgeStartSentinel
		{
			get { return m_KeyboardWedgeStartSentinel; }
			set { m_KeyboardWedgeStartSentinel = value; }
		}

		public string KeyboardWedgeEndSentinel
		{
			get { return m_KeyboardWedgeEndSentinel; }
			set { m_KeyboardWedgeEndSentinel = value; }
		}

		public string ScannerNumber
		{
			get { return m_ScannerNumber; }
			set { m_ScannerNumber = value; }
		}
	}
}
