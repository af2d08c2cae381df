
namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Test receipt printer that accepts text and discards it.
	/// </summary>
	public class MockPrintReceiptDevice : Device, ISupportsReceiptPrinting, IMockDevice
	{

		#region ISupportsReceiptPrinting Members

		public void PrintText(string text)
		{
			//do nothing, this is for testing purposes only
		}

		#endregion

	}
}
