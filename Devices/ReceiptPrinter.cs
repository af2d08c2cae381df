/*
 * Keeps the settings for one receipt printer as plain properties. Control codes are stored as the
 * configured text and exposed again through read-only views that hand that text to the base
 * class's list helpers on every read. Nothing converted is cached, so a changed code shows up on
 * the next read. Only the newline code is altered on the way in. PrintText does nothing here, so a
 * subclass supplies the actual printing and reads these properties.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Receipt printer settings holding control codes as text lists, with Ascii, Unicode and ANSI
	/// views that convert them to characters.
	/// </summary>
	public class ReceiptPrinter : Device, ISupportsReceiptPrinting, IMultiDevice
	{
		/// <summary>
		/// All code fields start as null until configured. Only the NewLineCode setter touches its
		/// value, so the other views pass whatever was set, null included, to the helpers.
		/// </summary>
		private string m_NewLineCode;
		private string m_TillDrawerCode;
		private string m_CurrencySymbolCode;
		private string m_DriverName;
		private string m_ReceiptCutCode;
		private string m_ReceiptWeightBoldCode;
		private string m_ReceiptWeightNormalCode;
		private string m_ReceiptPrintCentreCode;
		private string m_ReceiptPrintLeftCode;
		private string m_BarcodeCode;
		private string m_BarcodeEndCode;
		/// <summary>
		/// Code page and the Windows-driver flag default to 0 and false; neither is checked or used
		/// inside this class.
		/// </summary>
		private int m_CodePage;
		private bool m_UseWindowsDriver;

		/// <summary>
		/// Left null until set, which makes PrintQRCode false.
		/// </summary>
		private string m_QRCodeType;
		/// <summary>
		/// Margins default to 0 and accept any int, negatives included.
		/// </summary>
		private int m_marginLeft;
		private int m_marginTop;

		public ReceiptPrinter()
		{
			this.DeviceName = "ReceiptPrinter";
			// The driver name is "WindowsDriver" regardless of the UseWindowsDriver flag below.
			this.DeviceDriver = "WindowsDriver";
		}

		/// <summary>
		/// Backed by m_DriverName, which is separate from the DeviceDriver value set in the
		/// constructor.
		/// </summary>
		public string WindowsDriver
		{
			get { return m_DriverName; }
			set { m_DriverName = value; }
		}

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_RECEIPTPRINTER;
		}

		#region ISupportsReceiptPrinting Members

		/// <summary>
		/// Empty and virtual: text passed here is dropped unless a subclass overrides it.
		/// </summary>
		public virtual void PrintText(string text)
		{
		}
		#endregion

		/// <summary>
		/// Example: the typed four-character text \r\n is stored as two characters, carriage return
		/// then line feed.
		/// </summary>
		public string NewLineCode
		{
			get { return m_NewLineCode; }
			set
			{
				// Turns the typed two-character "\r" and "\n" into real control characters; a null
				// value throws here.
				value = value.Replace(@"\r", "\r");
				value = value.Replace(@"\n", "\n");
				m_NewLineCode = value;
			}
		}

		public string NewLineCodeAscii
		{
			// Because the setter already converted escapes, the Replace calls here only act on
			// text produced by the list conversion.
			get { return StringFromAsciiList(this.NewLineCode).Replace(@"\r", "\r").Replace(@"\n", "\n"); }
		}

		public string TillDrawerCode
		{
			get { return m_TillDrawerCode; }
			set { m_TillDrawerCode = value; }
		}

		public string TillDrawerCodeAscii
		{
			get { return StringFromAsciiList(this.TillDrawerCode); }
		}

		public string CurrencySymbolCode
		{
			get { return m_CurrencySymbolCode; }
			set { m_CurrencySymbolCode = value; }
		}

		public string CurrencySymbolCodeAscii
		{
			get { return StringFromAsciiList(this.CurrencySymbolCode); }
		}

		public string PrinterInitialize
		{
			// Fixed code list, not configurable, unlike the other codes.
			get { return StringFromAsciiList("27,64"); }
		}

		/// <summary>
		/// Reads the same stored CurrencySymbolCode as the Ascii view but passes it to the Unicode
		/// helper; the ANSI view below does the same with the ANSI helper.
		/// </summary>
		public string CurrencySymbolCodeUnicode
		{
			get
			{
				return StringFromUnicodeList(this.CurrencySymbolCode);
			}
		}

		public string CurrencySymbolCodeANSI
		{
			get
			{
				return StringFromANSIList(this.CurrencySymbolCode);
			}
		}

		public string ReceiptCutCode
		{
			get { return m_ReceiptCutCode; }
			set { m_ReceiptCutCode = value; }
		}

		public string ReceiptCutCodeAscii
		{
			get { return StringFromAsciiList(this.ReceiptCutCode); }
		}

		public string ReceiptWeightBoldCode
		{
			get { return m_ReceiptWeightBoldCode; }
			set { m_ReceiptWeightBoldCode = value; }
		}

		public string ReceiptWeightBoldCodeAscii
		{
			get { return StringFromAsciiList(this.ReceiptWeightBoldCode); }
		}

		public string ReceiptWeightNormalCode
		{
			get { return m_ReceiptWeightNormalCode; }
			set { m_ReceiptWeightNormalCode = value; }
		}

		public string ReceiptWeightNormalCodeAscii
		{
			get { return StringFromAsciiList(this.ReceiptWeightNormalCode); }
		}

		public string ReceiptPrintCentreCode
		{
			get { return m_ReceiptPrintCentreCode; }
			set { m_ReceiptPrintCentreCode = value; }
		}

		public string ReceiptPrintCentreCodeAscii
		{
			get { return StringFromAsciiList(this.ReceiptPrintCentreCode); }
		}

		public string ReceiptPrintLeftCode
		{
			get { return m_ReceiptPrintLeftCode; }
			set { m_ReceiptPrintLeftCode = value; }
		}

		public string ReceiptPrintLeftCodeAscii
		{
			get { return StringFromAsciiList(this.ReceiptPrintLeftCode); }
		}

		public string BarcodeCode
		{
			get { return m_BarcodeCode; }
			set { m_BarcodeCode = value; }
		}

		public string BarcodeCodeAscii
		{
			get { return StringFromAsciiList(this.BarcodeCode); }
		}

		/// <summary>
		/// BarcodeCode is likewise offered in Ascii, Unicode and ANSI forms, each built from the
		/// one stored string.
		/// </summary>
		public string BarcodeCodeUnicode
		{
			get { return StringFromUnicodeList(this.BarcodeCode); }
		}

		public string BarcodeCodeANSI
		{
			get { return StringFromANSIList(this.BarcodeCode); }
		}

		public string BarcodeEndCode
		{
			get { return m_BarcodeEndCode; }
			set { m_BarcodeEndCode = value; }
		}

		public string BarcodeEndCodeAscii
		{
			get { return StringFromAsciiList(this.BarcodeEndCode); }
		}

		/// <summary>
		/// The end code has only Ascii and Unicode views.
		/// </summary>
		public string BarcodeCodeEndUnicode
		{
			get { return StringFromUnicodeList(this.BarcodeEndCode); }
		}

		public int CodePage
		{
			get { return m_CodePage; }
			set { m_CodePage = value; }
		}

		public bool UseWindowsDriver
		{
			get { return m_UseWindowsDriver; }
			set { m_UseWindowsDriver = value; }
		}
		/// <summary>
		/// True only for the exact, case-sensitive types "Epson" or "Star"; null or any other value
		/// gives false.
		/// </summary>
		public bool PrintQRCode
		{
			// Recomputed from QRCodeType on each read, so setting QRCodeType to "Star" makes this
			// true at once, while "star" leaves it false.
			get
			{
				if ((m_QRCodeType == "Epson") || (m_QRCodeType == "Star"))
				{
					return true;
				}
				else
				{
					return false;
				}

			}
		}

		public string QRCodeType
		{
			get
			{
				return m_QRCodeType;
			}

			set
			{
				m_QRCodeType = value;
			}

		}

		public int MarginLeft
		{
			get
			{
				return m_marginLeft;
			}

			set
			{
				m_marginLeft = value;
			}

		}

		public int MarginTop
		{
			get
			{
				return m_marginTop;
			}

			set
			{
				m_marginTop = value;
			}

		}
	}
}
