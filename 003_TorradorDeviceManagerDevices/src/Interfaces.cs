using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Scan results arrive via events, not as a return value from RequestBarcodeScan.
	/// </summary>
	public interface IProvidesBarcodes
	{
		event BarcodeReceivedHandler OnBarcodeReceived;
		event BarcodeErrorHandler OnBarcodeError;
		void RequestBarcodeScan();
	}

	public interface IProvidesPhotos
	{
		event PhotoReceivedHandler OnPhotoReceived;
		event PhotoCancelledHandler OnPhotoCancelled;

		event PhotoErrorHandler OnPhotoError;

		/// <summary>
		/// Result comes back through the photo events; the size is a requested width and height.
		/// </summary>
		void RequestPhoto(int width, int height);
	}

	public interface IProvidesSmartcards
	{
		event SmartcardReceivedHandler OnSmartcardReceived;
		event SmartcardErrorHandler OnSmartcardError;
		void RequestSmartcardScan();

	}

	public interface IScansDocument
	{
		event DocumentScannedHandler OnDocumentScanned;

		event DocumentScanCancelledHandler OnDocumentScanCancelled;
		event DocumentScanErrorHandler OnDocumentScanError;

		/// <summary>
		/// Size limits are in bytes; the caller sets the upload target and MIME type.
		/// </summary>
		void ScanDocument(String uniqueScanId, String uploadUrl, String fileName, String mimeType, bool blackAndWhite, long minSizeBytes, long maxSizeBytes, String options);
	}

	public interface IStoresPaymentData
	{
		event SavePaymentDataHandler OnSavePaymentData;
		void RequestPrintPaymentData(string content);
	}

	public interface IStickyLabelPrinter
	{
		void Print(string text);
	}

	public interface ISupportsCardPrinting
	{
		void PrintCard(string cardData);
	}

	/// <summary>
	/// Implementations here return true from HasGateNumber for any input.
	/// </summary>
	public interface ISupportsGateOpening
	{
		void OpenGate(string gateNumber);
		void ProcessGateList(List<GateItem> gates);
		/// <summary>
		/// Variant of OpenGate with a flag for releasing at once.
		/// </summary>
		void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately);
		bool HasGateNumber(string gateNumber);
	}
}
