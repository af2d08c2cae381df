namespace Torrador.DeviceManager.Devices
{
	/// <summary>
	/// The card type a payment asks the pinpad for; the POS sends it as a number, 0 for the
	/// terminal's default.
	/// </summary>
	public enum PinpadCardType
	{
	}

	/// <summary>
	/// The transaction result a terminal reports, sent on to the POS as TRANSACTIONRESULT.
	/// </summary>
	public enum OciusTransactionResult
	{
		Error = -1,
		TransactionApproved = 0,
		CardholderRefused = 5
	}

	/// <summary>
	/// Whether a transaction also registers the card as an account on file; the value is written
	/// into the request record. No/NoRegister and the two token names are the same requests.
	/// </summary>
	public enum RegisterAccountOnFileRequest
	{
		No = 0,
		NoRegister = No,
		CreateNewAcountInformationToken = 2,
		RegisterWithoutPayment = CreateNewAcountInformationToken
	}

	/// <summary>
	/// The account-on-file outcome of a transaction reply; an absent value reads as 0.
	/// </summary>
	public enum RegisterAccountOnFileResult
	{
		TransactionAcceptedAndApproved_NoTokenGenerated = 0,
		TokenOfAccountGeneratedAndTransactionAcceptedAndApproved = 1,
		TokenOfAccountGeneratedAndTransactionRefused = 2,
		TokenOfAccountNotGeneratedAndTransactionRefused = 3
	}
}
