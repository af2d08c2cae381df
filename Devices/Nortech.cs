/*
 * Configuration for a device that combines barcode input with gate opening: port name, a
 * comma-separated gate list, gate open time and a terminating character. The gate and scan methods
 * are virtual with empty bodies, and HasGateNumber answers true for every gate. A derived class
 * has to override them for any of them to act.
 */
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.Devices
{
	public class Nortech : Device, IProvidesBarcodes, ISupportsGateOpening
	{
		private string m_PortName = string.Empty;
		private string m_GateList = string.Empty;
		/// <summary>
		/// Gate open time sent to the controller as two digits (e.g. "05"); 2 unless set.
		/// </summary>
		private int m_GateOpenTime = 2;
		private string m_TerminatingCharacter = "\r";

		public Nortech()
		{
			this.DeviceName = "GateController";
			this.DeviceDriver = "Nortech";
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

		public virtual bool HasGateNumber(string gateNumber)
		{
			return true;
		}
		#endregion

		public int GateOpenTime
		{
			get { return m_GateOpenTime; }
			set { m_GateOpenTime = value; }
		}

		/// <summary>
		/// Unlike KeyboardWedge and SerialPortBarcodeReader, this setter stores escape text such as
		/// backslash-r exactly as given and does not convert it to a control character.
		/// </summary>
		public string TerminatingCharacter
		{
			get { return m_TerminatingCharacter; }
			set { m_TerminatingCharacter = value; }
		}

		public string GateList
		{
			get { return m_GateList; }
			set { m_GateList = value; }
		}

		/// <summary>
		/// Splits GateList on commas without trimming: "1,2, 3" gives "1", "2" and " 3", and the
		/// default empty list gives one empty string rather than an empty array.
		/// </summary>
		public string[] GetGates()
		{
			return m_GateList.Split(',');
		}

		public string PortName
		{
			get { return m_PortName; }
			set { m_PortName = value; }
		}

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_NORTECH;
		}
	}
}
