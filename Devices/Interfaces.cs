/*
 * Declares the capability contracts that device classes implement, one interface per kind of
 * hardware task, plus three marker interfaces that have no members. A device class combines
 * several of them: Nortech and Paxton, for example, pair barcodes with gate opening. A caller can
 * therefore find a capability by testing a device's type. Every method returns void except
 * HasGateNumber. The interfaces that report results (barcodes, photos, smartcards, document scans,
 * payment data and payments) declare one event per outcome, so callers subscribe first and then
 * issue the request.
 */
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// MockBarcodeDevice raises OnBarcodeReceived from inside RequestBarcodeScan itself, so a
	/// handler attached only after the request would miss the result; attach handlers first.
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
		/// Returns nothing; whether the scan finished, was cancelled or failed is reported through
		/// the three events above.
		/// </summary>
		void ScanDocument(String uniqueScanId, String uploadUrl, String fileName, String mimeType, bool blackAndWhite, long minSizeBytes, long maxSizeBytes, String options);
	}

	/// <summary>
	/// Ocius and OciusPayware both implement this alongside ISupportsPayment.
	/// </summary>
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
	/// A device that opens gates; HasGateNumber tells whether it serves the given gate number.
	/// </summary>
	public interface ISupportsGateOpening
	{
		void OpenGate(string gateNumber);
		void ProcessGateList(List<GateItem> gates);
		void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately);
		/// <summary>
		/// Gate numbers are strings throughout this interface; Nortech and Paxton as declared here
		/// return true from HasGateNumber for any value, null included.
		/// </summary>
		bool HasGateNumber(string gateNumber);
	}

	public interface ISupportsPayment
	{
		/// <summary>
		/// Every method of this interface returns void, so outcomes of payments, tokens, voids and
		/// custom commands are reported through these ten events; Ocius and OciusPayware declare
		/// all ten.
		/// </summary>
		event PaymentErrorHandler OnPaymentError;
		event PaymentRefusedHandler OnPaymentRefused;
		event PaymentProcessedHandler OnPaymentProcessed;
		event PaymentCancelledHandler OnPaymentCancelled;
		event TokenGeneratedHandler OnTokenGenerated;
		event TokenRefusedHandler OnTokenRefused;
		event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
		event PaymentVoidProcessedHandler OnPaymentVoidProcessed;
		event PaymentProgressHandler OnPaymentProgress;
		event CustomCommandCallBackHandler OnCustomCommandCallBack;

		void CancelPayment();

		/// <summary>
		/// The outcome comes back through the payment events.
		/// </summary>
		void RequestPayment(string merchantAccountNumber,
			string merchantReference, decimal amount, decimal cashbackAmount,
			bool refund, bool offline, bool forceOnline, bool cardholderNotPresent,
			bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction,
			bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce,
			bool cnpBetting,
			string accountId, PinpadCardType cardType);

		void Login(string userId, string password, string options);
		void Logout();
		void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent);
		void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent);
		void RequestCustomCommand(string command);
	}

	public interface ISupportsReceiptPrinting
	{
		void PrintText(string text);
	}

	public interface ISupportsReceiptImagePrinting
	{
		void PrintReceiptImage(byte[] image);
	}

	public interface ISupportsTillDrawerOpening
	{
		void OpenDrawer();
	}

	/// <summary>
	/// Marks a device type of which several can be configured.
	/// </summary>
	public interface IMultiDevice
	{
	}

	/// <summary>
	/// Marks a device that stands in for hardware; the device editor does not offer it.
	/// </summary>
	public interface IMockDevice
	{
	}

	/// <summary>
	/// Marks a device that is configured but not loaded.
	/// </summary>
	public interface IDeviceDisabled
	{
	}
}
