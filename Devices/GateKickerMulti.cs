using System.Collections.Generic;

namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Multi-gate serial gate opener; the gate operations are virtual no-ops for a subclass.
	/// </summary>
	public class GateKickerMulti : Device, ISupportsGateOpening
	{
		private string m_PortName = string.Empty;

		public GateKickerMulti()
		{
			this.DeviceName = "GateKickerMulti";
			this.DeviceDriver = "GateKickerMulti";
		}

		public string PortName
		{
			get { return m_PortName; }
			set { m_PortName = value; }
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
