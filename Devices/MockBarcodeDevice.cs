/*
 * Mock barcode source: RequestBarcodeScan raises OnBarcodeReceived synchronously with a fixed
 * value and a new Device instead of itself; OnBarcodeError is never raised.
 */
namespace Torrador.DeviceManager.Devices
{
	public class MockBarcodeDevice : Device, IProvidesBarcodes, IMockDevice
	{

		public event BarcodeReceivedHandler OnBarcodeReceived;
		public event BarcodeErrorHandler OnBarcodeError;

		public void RequestBarcodeScan()
		{
			if (this.OnBarcodeReceived != null)
			{
				this.OnBarcodeReceived(this, new BarcodeReceivedEventArgs(new Torrador.DeviceManager.Devices.Device(), "b"));
			}
		}
	}
}
