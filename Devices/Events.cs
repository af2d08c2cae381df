/*
 * Declares the callback types that device classes in this namespace use for their events. Every
 * handler takes the raising object as sender plus an argument object, and for nearly every
 * delegate that object is its own typed event-args class. The device interfaces declare events of
 * these types. A device therefore reports scan, photo, smartcard and payment outcomes by raising
 * events rather than by returning values.
 */
using System;

namespace Torrador.DeviceManager.Devices
{
	public delegate void BarcodeReceivedHandler(object sender, BarcodeReceivedEventArgs e);

	public delegate void BarcodeErrorHandler(object sender, BarcodeErrorEventArgs e);

	public delegate void DocumentScannedHandler(object sender, DocumentScannedEventArgs e);

	/// <summary>
	/// Cancellation has its own handler type, apart from success and error, so the three outcomes
	/// of a document scan can be told apart.
	/// </summary>
	public delegate void DocumentScanCancelledHandler(object sender, DocumentScanCancelledEventArgs e);

	public delegate void DocumentScanErrorHandler(object sender, DocumentScanErrorEventArgs e);

	public delegate void ConnectionStatusAcknowledgementHandler(object sender, ConnectionStatusAcknowledgementEventArgs e);

	/// <summary>
	/// Reuses the barcode event args, so a gate list request arrives with barcode data.
	/// </summary>
	public delegate void GateListRequestHandler(object sender, BarcodeReceivedEventArgs e);

	/// <summary>
	/// Takes plain EventArgs, so no gate data travels in the arguments.
	/// </summary>
	public delegate void GateListRecievedHandler(object sender, EventArgs args);

	public delegate void CustomCommandCallBackHandler(object sender, CustomCommandCallBackEventArgs e);

	public delegate void PhotoReceivedHandler(object sender, PhotoReceivedEventArgs e);

	public delegate void PhotoCancelledHandler(object sender, PhotoCancelledEventArgs e);

	public delegate void PhotoErrorHandler(object sender, PhotoErrorEventArgs e);

	public delegate void SmartcardReceivedHandler(object sender, SmartcardReceivedEventArgs e);

	public delegate void SmartcardErrorHandler(object sender, SmartcardErrorEventArgs e);

	public delegate void PaymentProcessedHandler(object sender, PaymentProcessedEventArgs e);

	public delegate void PaymentRefusedHandler(object sender, PaymentRefusedEventArgs e);

	public delegate void PaymentErrorHandler(object sender, PaymentErrorEventArgs e);

	public delegate void PaymentCancelledHandler(object sender, PaymentCancelledEventArgs e);

	public delegate void TokenGeneratedHandler(object sender, TokenGeneratedEventArgs e);

	public delegate void TokenRefusedHandler(object sender, TokenRefusedEventArgs e);

	public delegate void TokenGeneratedPartiallyHandler(object sender, TokenGeneratedPartiallyEventArgs e);

	public delegate void PaymentVoidProcessedHandler(object sender, PaymentVoidProcessedEventArgs e);

	/// <summary>
	/// Progress reports are kept apart from the final payment outcomes declared above.
	/// </summary>
	public delegate void PaymentProgressHandler(object sender, PaymentProgressEventArgs e);

	public delegate void SavePaymentDataHandler(object sender, SavePaymentDataEventArgs e);
}
