
/*
 * Configuration and payment contract for a payment device set up through IpAddress, IpPort,
 * Timeout and Logfile. It implements ISupportsPayment and IStoresPaymentData, but every request
 * method has an empty body and nothing in this class raises an event. Any behaviour has to come
 * from overrides of the virtual members.
 */
namespace Torrador.DeviceManager.Devices
{
	public class Ocius : Torrador.DeviceManager.Devices.Device, ISupportsPayment, IStoresPaymentData
	{
		public Ocius()
		{
			DeviceName = "PaymentDevice";
			DeviceDriver = "Ocius";
		}

		public virtual event PaymentErrorHandler OnPaymentError;
		public virtual event PaymentRefusedHandler OnPaymentRefused;
		public virtual event PaymentProcessedHandler OnPaymentProcessed;
		public virtual event PaymentCancelledHandler OnPaymentCancelled;
		public virtual event TokenGeneratedHandler OnTokenGenerated;
		public virtual event TokenRefusedHandler OnTokenRefused;
		/// <summary>
		/// Unlike the other events, OnTokenGeneratedPartially and OnPaymentVoidProcessed are not
		/// virtual, so a derived class cannot override them, only hide them with new.
		/// </summary>
		public event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
		public event PaymentVoidProcessedHandler OnPaymentVoidProcessed;
		public virtual event PaymentProgressHandler OnPaymentProgress;
		public virtual event CustomCommandCallBackHandler OnCustomCommandCallBack;
		public virtual event SavePaymentDataHandler OnSavePaymentData;
		public virtual void CancelPayment()
		{
		}

		/// <summary>
		/// This five-argument overload is not part of ISupportsPayment; calls through the interface
		/// reach the long overload below.
		/// </summary>
		public virtual void RequestPayment(string merchantAccountNumber, string merchantReferenceNumber, decimal amount, decimal cashbackAmount, bool refund)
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

		/// <summary>
		/// Also not virtual, so a call through this type or the interface reaches this empty body
		/// even on a derived instance, unless that class re-implements ISupportsPayment.
		/// </summary>
		public void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
		{
		}

		public virtual void RequestCustomCommand(string command)
		{
		}

		/// <summary>
		/// No initial values are set, so IpAddress and Logfile start null and IpPort and Timeout
		/// start at zero.
		/// </summary>
		private string _ipAddress;

		public string IpAddress { get { return _ipAddress; } set { _ipAddress = value; } }

		private int _ipPort;

		public int IpPort { get { return _ipPort; } set { _ipPort = value; } }

		private int _timeout;

		public int Timeout { get { return _timeout; } set { _timeout = value; } }

		private string _logfile;

		public string Logfile { get { return _logfile; } set { _logfile = value; } }

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_OCIUS;
		}

		public virtual void RequestPrintPaymentData(string content)
		{
		}
	}
}
