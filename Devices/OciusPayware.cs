
/*
 * Offers the same payment contract and member set as Ocius, with the same empty virtual bodies and
 * the same two non-virtual events. It differs in its connection settings: instead of a single port
 * it has a transaction port and a status port, which default to 25000 and 25001. It also returns
 * its friendly name as a literal.
 */
namespace Torrador.DeviceManager.Devices
{
	public class OciusPayware : Device, ISupportsPayment, IStoresPaymentData
	{
		public OciusPayware()
		{
			DeviceName = "PaymentDevice";
			DeviceDriver = "OciusPayware";
		}

		public virtual event PaymentErrorHandler OnPaymentError;
		public virtual event PaymentRefusedHandler OnPaymentRefused;
		public virtual event PaymentProcessedHandler OnPaymentProcessed;
		public virtual event PaymentCancelledHandler OnPaymentCancelled;
		public virtual event TokenGeneratedHandler OnTokenGenerated;
		public virtual event TokenRefusedHandler OnTokenRefused;
		/// <summary>
		/// As in Ocius, these two events and RequestPaymentVoid are not virtual, so a derived class
		/// can only hide them, not override them.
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
		/// An extra five-argument overload outside ISupportsPayment; interface calls land on the
		/// long overload below.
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

		public virtual void RequestPrintPaymentData(string content)
		{
		}

		public void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
		{
		}

		public virtual void RequestCustomCommand(string command)
		{
		}

		private string _ipAddress;

		public string IpAddress { get { return _ipAddress; } set { _ipAddress = value; } }

		/// <summary>
		/// Only the two ports have initial values; IpAddress and Logfile start null and Timeout
		/// starts at zero.
		/// </summary>
		private int _txnPort = 25000;
		public int TxnPort { get { return _txnPort; } set { _txnPort = value; } }

		private int _statusPort = 25001;
		public int StatusPort { get { return _statusPort; } set { _statusPort = value; } }

		private int _timeout;

		public int Timeout { get { return _timeout; } set { _timeout = value; } }

		private string _logfile;

		public string Logfile { get { return _logfile; } set { _logfile = value; } }

		/// <summary>
		/// Returns a fixed literal, whereas every other class here that overrides ToFriendlyName
		/// reads its name from Strings.
		/// </summary>
		public override string ToFriendlyName()
		{
			return "OciusPayware";
		}
	}
}
