namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Global Payments UK pinpad settings: the local port the pinpad connects to and a log file;
	/// every payment request is a virtual no-op for a subclass to implement.
	/// </summary>
	public class GlobalPaymentsUKPinpad : Device, ISupportsPayment, IStoresPaymentData
	{
		/// <summary>
		/// Only a port is kept, with no address. It stays zero until the configuration sets it.
		/// </summary>
		private int m_IpPort;
		private string m_Logfile = string.Empty;

		/// <summary>
		/// The display name and the driver name both start as the class name.
		/// </summary>
		public GlobalPaymentsUKPinpad()
		{
			this.DeviceName = "GlobalPaymentsUKPinpad";
			this.DeviceDriver = "GlobalPaymentsUKPinpad";
		}

		public int IpPort
		{
			get { return m_IpPort; }
			set { m_IpPort = value; }
		}

		public string Logfile
		{
			get { return m_Logfile; }
			set { m_Logfile = value; }
		}

		#region ISupportsPayment Members

		/// <summary>
		/// These events are virtual and never raised here. Nothing fires until a subclass overrides
		/// and raises them.
		/// </summary>
		public virtual event PaymentErrorHandler OnPaymentError;
		public virtual event PaymentRefusedHandler OnPaymentRefused;
		public virtual event PaymentProcessedHandler OnPaymentProcessed;
		public virtual event PaymentCancelledHandler OnPaymentCancelled;
		public virtual event TokenGeneratedHandler OnTokenGenerated;
		public virtual event TokenRefusedHandler OnTokenRefused;
		public virtual event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
		public virtual event PaymentVoidProcessedHandler OnPaymentVoidProcessed;
		public virtual event PaymentProgressHandler OnPaymentProgress;
		public virtual event CustomCommandCallBackHandler OnCustomCommandCallBack;

		public virtual void CancelPayment()
		{
		}

		/// <summary>
		/// The bool flags are positional. A swapped pair compiles but changes the meaning of the
		/// payment request.
		/// </summary>
		public virtual void RequestPayment(string merchantAccountNumber,
			string merchantReference, decimal amount, decimal cashbackAmount,
			bool refund, bool offline, bool forceOnline, bool cardholderNotPresent,
			bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction,
			bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce,
			bool cnpBetting,
			string accountId, PinpadCardType cardType)
		{
		}

		public virtual void Login(string userId, string password, string options)
		{
		}

		public virtual void Logout()
		{
		}

		public virtual void RequestToken(string merchantAccountNumber,
			string merchantReference, string accountId, bool customerNotPresent)
		{
		}

		public virtual void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
		{
		}

		public virtual void RequestCustomCommand(string command)
		{
		}

		#endregion

		#region IStoresPaymentData Members

		/// <summary>
		/// This event is never raised here either.
		/// </summary>
		public virtual event SavePaymentDataHandler OnSavePaymentData;

		/// <summary>
		/// The content is dropped unless a subclass overrides this method.
		/// </summary>
		public virtual void RequestPrintPaymentData(string content)
		{
		}

		#endregion
	}
}
