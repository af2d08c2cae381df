/*
 * Configuration for a receipt image printer, marked with IMultiDevice. It holds a printer name and
 * an image format, and PrintReceiptImage is virtual with an empty body here.
 */
namespace Torrador.DeviceManager.Devices
{
	public class ReceiptImagePrinter : Device, ISupportsReceiptImagePrinting, IMultiDevice
	{
		private string m_DriverName;
		private string m_ImageFormat;

		public ReceiptImagePrinter()
		{
			this.DeviceName = "ReceiptImagePrinter";
			this.DeviceDriver = "ReceiptImagePrinter";
		}

		/// <summary>
		/// Name of the printer the receipt images are sent to.
		/// </summary>
		public string WinRDriver
		{
			// The property is called WinRDriver but reads and writes m_DriverName; both it and
			// ImageFormat start null.
			get { return m_DriverName; }
			set { m_DriverName = value; }
		}

		public string ImageFormat
		{
			get { return m_ImageFormat; }
			set { m_ImageFormat = value; }
		}

		#region ISupportsReceiptImagePrinting Members

		public virtual void PrintReceiptImage(byte[] img)
		{
		}

		#endregion

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_RECEIPTIMAGEPRINTER;
		}
	}
}
