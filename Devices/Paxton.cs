/*
 * Holds connection settings (host, port, login name, password, log file) and a gate open time for
 * a device that implements both barcode input and gate opening. DeviceName and DeviceDriver are
 * both set to "Paxton". Every contract method is virtual with an empty body except HasGateNumber,
 * which answers true for every gate.
 */
using System.Collections.Generic;

namespace Torrador.DeviceManager.Devices
{
	public class Paxton : Device, IProvidesBarcodes, ISupportsGateOpening
	{
		private string m_Host;
		private int m_Port;
		private string m_LoginName;
		private string m_Password;
		public virtual event BarcodeReceivedHandler OnBarcodeReceived;
		public virtual event BarcodeErrorHandler OnBarcodeError;

		/// <summary>
		/// Open time passed to the Paxton client with each gate opening; 3000 unless set.
		/// </summary>
		int m_GateOpenTime = 3000;

		private string m_logFile = string.Empty;

		public Paxton()
		{
			this.DeviceName = "Paxton";
			this.DeviceDriver = "Paxton";
		}

		/// <summary>
		/// Host, LoginName and Password start null and Port at zero, while Logfile starts as an
		/// empty string, so an unset host and an unset log file look different: null versus empty.
		/// </summary>
		public string Host { get { return m_Host; } set { m_Host = value; } }

		public int Port { get { return m_Port; } set { m_Port = value; } }

		public string LoginName { get { return m_LoginName; } set { m_LoginName = value; } }

		public string Password { get { return m_Password; } set { m_Password = value; } }

		public int GateOpenTime { get { return m_GateOpenTime; } set { m_GateOpenTime = value; } }

		public string Logfile { get { return m_logFile; } set { m_logFile = value; } }

		public virtual void RequestBarcodeScan()
		{

		}

		public virtual void OpenGate(string gateNumber)
		{
		}

		public virtual void ProcessGateList(List<GateItem> gates)
		{
		}

		public virtual void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately)
		{
		}

		public virtual bool HasGateNumber(string gateNumber)
		{
			return true;
		}
	}
}
