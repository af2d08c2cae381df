namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// Payment device reached through a smart gateway service and a local smart client; every
	/// payment request is a virtual no-op for a subclass to implement.
	/// </summary>
	public class CapitaPinpad : Device, ISupportsPayment, IStoresPaymentData
	{
		/// <summary>
		/// Kept when SmartClientPort is missing or not a positive number, because the loader only
		/// assigns a port greater than zero.
		/// </summary>
		private const int DEFAULT_SMARTCLIENTPORT = 8080;

		private string m_SmartGatewayServiceUrl = string.Empty;
		private string m_SmartClientAddress = string.Empty;
		private int m_SmartClientPort = DEFAULT_SMARTCLIENTPORT;
		private int m_Timeout;
		private string m_Logfile = string.Empty;

		public CapitaPinpad()
		{
			this.DeviceName = "CapitaPinpad";
			this.DeviceDriver = "CapitaPinpad";
		}

		public string SmartGatewayServiceUrl
		{
			get { return m_SmartGatewayServiceUrl; }
			set { m_SmartGatewayServiceUrl = value; }
		}

		public string SmartClientAddress
		{
			get { return m_SmartClientAddress; }
			set { m_SmartClientAddress = value; }
		}

		public int SmartClientPort
		{
			get { return m_SmartClientPort; }
			set { m_SmartClientPort = value; }
		}

		/// <summary>
		/// Not read from configuration, so it stays 0 unless set in code.
		/// </summary>
		public int Timeout
		{
			get { return m_Timeout; }
			set { m_Timeout = value; }
		}

		/// <summary>
		/// An empty value turns logging off.
		/// </summary>
		public string Logfile
		{
			get { return m_Logfile; }
			set { m_Logfile = value; }
		}

		#region ISupportsPayment Members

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

		public virtual event SavePaymentDataHandler OnSavePaymentData;

		public virtual void RequestPrintPaymentData(string content)
		{
		}

		#endregion
	}
}
