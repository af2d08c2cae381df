namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Smartcard reader that also reports the card id as a barcode; both scan requests are
	/// virtual no-ops for a subclass.
	/// </summary>
	public class FujitsuSmartcard : Device, IProvidesBarcodes, IProvidesSmartcards
	{
		private string m_Pin = "1234";

		public FujitsuSmartcard()
		{
			this.DeviceName = "SmartcardReader";
			this.DeviceDriver = "FujitsuSmartcard";
		}

		/// <summary>
		/// The PIN presented to the card for a full read; 1234 unless set.
		/// </summary>
		public string Pin { get { return m_Pin; } set { m_Pin = value; } }

		#region IProvidesBarcodes Members

		public virtual event BarcodeReceivedHandler OnBarcodeReceived;

		public virtual event BarcodeErrorHandler OnBarcodeError;

		public virtual void RequestBarcodeScan()
		{
		}

		#endregion

		#region IProvidesSmartcards Members

		public virtual event SmartcardReceivedHandler OnSmartcardReceived;

		public virtual event SmartcardErrorHandler OnSmartcardError;

		public virtual void RequestSmartcardScan()
		{
		}

		#endregion

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_FUJITSU;
		}
	}
}
