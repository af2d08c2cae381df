namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Card printer settings: the Windows printer and the card template; PrintCard is a virtual
	/// no-op for a subclass.
	/// </summary>
	public class CardPrinter : Device, ISupportsCardPrinting
	{
		private string m_WinDriver = string.Empty;
		private string m_TemplateFile = string.Empty;

		public CardPrinter()
		{
			this.DeviceName = "CardPrinter";
			this.DeviceDriver = "ImagePrinter";
		}

		public string WinDriver
		{
			get { return m_WinDriver; }
			set { m_WinDriver = value; }
		}

		public string TemplateFile
		{
			get { return m_TemplateFile; }
			set { m_TemplateFile = value; }
		}

		#region ISupportsCardPrinting Members

		public virtual void PrintCard(string cardData)
		{
		}

		#endregion

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_CARDPRINTER;
		}
	}
}
