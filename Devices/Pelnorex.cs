using System.Collections.Generic;

namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Access-control controller reached over TCP/IP that reports card reads as barcodes; the
	/// display texts keep their English defaults unless configured.
	/// </summary>
	public class Pelnorex : Device, IProvidesBarcodes, ISupportsGateOpening
	{
		private string m_IpAddress = string.Empty;
		private int m_Port;
		private string m_Password = string.Empty;
		private string m_ClientName = Environment.MachineName;
		private string m_TextAccessDenied = "Access Denied";
		private string m_TextEntryAllowed = "Entry Allowed";
		private string m_TextLockerInUse = "Locker In Use";
		private string m_TextExitAllowed = "Exit Allowed";

		public Pelnorex()
		{
			this.DeviceName = "Pelnorex";
			this.DeviceDriver = "Pelnorex";
		}

		public string IpAddress
		{
			get { return m_IpAddress; }
			set { m_IpAddress = value; }
		}

		public int Port
		{
			get { return m_Port; }
			set { m_Port = value; }
		}

		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; }
		}

		/// <summary>
		/// Not read from configuration: the machine name. The controller's answer to this client
		/// name is what starts adding and starting the configured devices, so it must not be empty.
		/// </summary>
		public string ClientName
		{
			get { return m_ClientName; }
			set { m_ClientName = value; }
		}

		public string TextAccessDenied
		{
			get { return m_TextAccessDenied; }
			set { m_TextAccessDenied = value; }
		}

		public string TextEntryAllowed
		{
			get { return m_TextEntryAllowed; }
			set { m_TextEntryAllowed = value; }
		}

		public string TextLockerInUse
		{
			get { return m_TextLockerInUse; }
			set { m_TextLockerInUse = value; }
		}

		public string TextExitAllowed
		{
			get { return m_TextExitAllowed; }
			set { m_TextExitAllowed = value; }
		}

		#region IProvidesBarcodes Members

		public virtual event BarcodeReceivedHandler OnBarcodeReceived;

		public virtual event BarcodeErrorHandler OnBarcodeError;

		public virtual void RequestBarcodeScan()
		{
		}

		#endregion

		#region ISupportsGateOpening Members

		public virtual void OpenGate(string gateNumber)
		{
		}

		public virtual void ProcessGateList(List<GateItem> gates)
		{
		}

		public virtual void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately)
		{
		}

		/// <summary>
		/// Always answers true here, so every gate number is accepted until a subclass overrides
		/// it.
		/// </summary>
		public virtual bool HasGateNumber(string gateNumber)
		{
			return true;
		}

		#endregion
	}
}
