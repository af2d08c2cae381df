using System.Collections.Generic;

namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Single-gate serial gate opener; it owns exactly one gate number, and the gate operations
	/// are virtual no-ops for a subclass.
	/// </summary>
	public class GateKicker : Device, ISupportsGateOpening
	{
		private string m_PortName = string.Empty;
		private string m_GateNumber = string.Empty;

		public GateKicker()
		{
			this.DeviceName = "GateKicker";
			this.DeviceDriver = "GateKicker";
		}

		public string PortName
		{
			get { return m_PortName; }
			set { m_PortName = value; }
		}

		public string GateNumber
		{
			get { return m_GateNumber; }
			set { m_GateNumber = value; }
		}

		#region ISupportsGateOpening Members

		public virtual void OpenGate(string gateNumber)
		{
		}

		public virtual void ProcessGateList(List<GateItem> gates)
		{
		}

		/// <summary>
		/// A kicker only pulses the gate, so a release option opens it as OpenGate does.
		/// </summary>
		public virtual void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately)
		{
			OpenGate(gateNumber);
		}

		/// <summary>
		/// True only when gateNumber equals the configured GateNumber (exact, case-sensitive
		/// match), so callers can pick the GateKicker that owns a gate.
		/// </summary>
		public virtual bool HasGateNumber(string gateNumber)
		{
			return string.Equals(gateNumber, m_GateNumber);
		}

		#endregion
	}
}
