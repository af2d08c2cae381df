namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Till drawer pulsed through its parent receipt printer; it has no settings of its own, and
	/// OpenDrawer is a virtual no-op for a subclass.
	/// </summary>
	public class DaisyChainedTillDrawer : Device, ISupportsTillDrawerOpening
	{
		public DaisyChainedTillDrawer()
		{
			this.DeviceName = "TillDrawer";
			this.DeviceDriver = "DaisyChainedTillDrawer";
		}

		#region ISupportsTillDrawerOpening Members

		public virtual void OpenDrawer()
		{
		}

		#endregion

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_TILLDRAWER_DAISYCHAINED;
		}
	}
}
