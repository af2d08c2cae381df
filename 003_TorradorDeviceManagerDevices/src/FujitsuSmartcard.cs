namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Smartcard reader that also reports the card id as a barcode; both scan requests are
	/// virtual no-ops for a subclass.
	/// </summary>
	public class FujitsuSmartcard : Device, IProvidesBarcodes, IProvidesSmartcards
	{
		public FujitsuSmartcard()
		{
			this.DeviceName = "SmartcardReader";
			this.DeviceDriver = "FujitsuSmartcard";
		}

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
