/*
 * Configures a till drawer through a port name and an opening code held as a comma-separated list
 * of numbers, which defaults to DEFAULT_POPCODE. OpenDrawer is virtual and empty here.
 */
namespace Torrador.DeviceManager.Devices
{
	public class SerialTillDrawer : Device, ISupportsTillDrawerOpening
	{
		/// <summary>
		/// Pop code used when none is configured.
		/// </summary>
		private const string DEFAULT_POPCODE = "80,80,80,80,80,80,80,80,80,80,80,80,80,80,80,80,80,80,13,10";

		private string m_PortName = string.Empty;
		private string m_PopCode = DEFAULT_POPCODE;

		public SerialTillDrawer()
		{
			this.DeviceName = "TillDrawer";
			this.DeviceDriver = "SerialTillDrawer";
		}

		public string PortName
		{
			get { return m_PortName; }
			set { m_PortName = value; }
		}

		public string PopCode
		{
			get { return m_PopCode; }
			set { m_PopCode = value; }
		}

		public string PopCodeAscii
		{
			// Worked out on every read by passing PopCode to StringFromAsciiList, so it always
			// follows the current PopCode and has no setter of its own.
			get { return StringFromAsciiList(this.PopCode); }
		}

		#region ISupportsTillDrawerOpening Members

		public virtual void OpenDrawer()
		{
		}

		#endregion

		public override string ToFriendlyName()
		{
            return Strings.FRIENDLYNAME_TILLDRAWER_SERIAL;
        }
    }
}
