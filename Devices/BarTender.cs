namespace Torrador.DeviceManager.Devices
{
    /// <summary>
    /// This class provides the driver for BarTender sticky label printers
    /// </summary>
    public class BarTender : Device, IStickyLabelPrinter
    {
        #region Private Members

        /// <summary>
        /// Folder path for the printer; nothing in this class reads it, so its meaning is left to
        /// callers.
        /// </summary>
        private string m_Directory;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Constructor for the BarTender device class
        /// </summary>
        public BarTender()
        {
            DeviceName = "BarTender";
            DeviceDriver = "BarTender";
        }
        #endregion

        #region "Properties"

        public string Directory
        {
            get { return m_Directory; }
            set { m_Directory = value; }
        }

        #endregion

        #region "Device Class (from here)"

        public override string ToFriendlyName()
        {
            return "Bar Tender";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The body is empty, so printing through this class does nothing unless a subclass
        /// overrides it.
        /// </summary>
        public virtual void Print(string text)
        {
        }

        #endregion
    }
}
