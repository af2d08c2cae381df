using System;

namespace Torrador.DeviceManager.Devices
{
	public delegate void BarcodeReceivedHandler(object sender, BarcodeReceivedEventArgs e);

	public delegate void BarcodeErrorHandler(object sender, BarcodeErrorEventArgs e);

	public delegate void DocumentScannedHandler(object sender, DocumentScannedEventArgs e);

	public delegate void DocumentScanCancelledHandler(object sender, DocumentScanCancelledEventArgs e);

	public delegate void DocumentScanErrorHandler(object sender, DocumentScanErrorEventArgs e);

	public delegate void ConnectionStatusAcknowledgementHandler(object sender, ConnectionStatusAcknowledgementEventArgs e);

	/// <summary>
	/// Reuses the barcode event args, so a gate list request arrives with barcode data.
	/// </summary>
	public delegate void GateListRequestHandler(object sender, BarcodeReceivedEventArgs e);

	/// <summary>
	/// Spelled "Recieved"; rename only together with all its users.
	/// </summary>
	public delegate void GateListRecievedHandler(object sender, EventArgs args);

	public delegate void CustomCommandCallBackHandler(object sender, CustomCommandCallBackEventArgs e);
}
