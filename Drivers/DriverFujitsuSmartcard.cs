/*
 * Reads an identity card through a late-bound reader component and reports the result through
 * events. Each scan creates a new reader from PROG_ID and calls its methods by name through
 * reflection: GetField reads text items and GetFieldDate reads dd?mm?yyyy dates. A barcode scan
 * reads only the card id. A smartcard scan first presents Pin and then reads fifty items, while a
 * progress form tracks each step through AddProgress. m_frmProgress is shared state that exists
 * only during a smartcard scan. A failure at any step raises the matching error event instead of a
 * partial result.
 */
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared.Extensions;
using Torrador.DeviceManager.Drivers.Forms;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using System;
using System.Reflection;
using System.Globalization;
using System.Threading;


namespace Torrador.DeviceManager.Drivers
{
	/// <summary>
	/// Replaces the base class's empty scan requests with real reads and adds the IDriver
	/// lifecycle. The four events are re-declared so that this class can raise them.
	/// </summary>
	public class DriverFujitsuSmartcard : Devices.FujitsuSmartcard, IDriver
	{
		#region Constants

		/// <summary>
		/// Every request creates a fresh instance of this COM component. Mono has no COM
		/// activation, so the type is the managed stand-in of that name (stubs/FJSmartCard.cs).
		/// </summary>
		private const string PROG_ID				= "FJSmartCard.CCDAReader";
		/// <summary>
		/// The item whose value is used as the card identity; both scan paths treat an empty value
		/// as no card.
		/// </summary>
		private const string FIELD_SMARTCARDID		= "SMARTCARDID";
		/// <summary>
		/// These member names are looked up at run time by InvokeMember without IgnoreCase, so they
		/// must match the component's method names exactly, including case.
		/// </summary>
		private const string METHOD_GETDATAITEM		= "GetDataItem";
		private const string METHOD_PRESENTPIN		= "PresentPin";
		/// <summary>
		/// Progress maximum for a smartcard scan: two setup steps (connecting and PIN) plus fifty
		/// item reads (the card id and the 49 items below) make 52 AddProgress calls.
		/// </summary>
		private const int    ROUGH_FIELD_COUNT		= 52;

		// Fujitsu Smart Card Field Names
		private const string FIELD_CARDNO					= "CARDNO";
		/// <summary>
		/// These item names, like CARDNO above, are passed verbatim to GetDataItem, and
		/// RequestSmartcardScan reads them in this order.
		/// </summary>
		private const string FIELD_SURNAME					= "SURNAME";
		private const string FIELD_TITLE					= "TITLE";
		private const string FIELD_FORENAMES				= "FORENAME";
		private const string FIELD_INITIALS					= "MIDDLE INITIALS";
		private const string FIELD_DOB						= "DATE OF BIRTH";
		private const string FIELD_HOUSENUMBER				= "HOUSE NUMBER/NAME";
		private const string FIELD_SUBDWELLING				= "SUBDWELLING";
		private const string FIELD_STREETNAME				= "STREET";
		private const string FIELD_LOCALITY					= "LOCALITY";
		private const string FIELD_POSTTOWN					= "POSTAL TOWN";
		private const string FIELD_COUNTY					= "COUNTY";
		private const string FIELD_POSTCODE					= "POSTCODE";
		private const string FIELD_ADDRESSVALID				= "ADDRESS VALID";
		private const string FIELD_DISTRICT					= "DISTRICT";
		private const string FIELD_HOMETEL					= "HOMETEL";
		private const string FIELD_WORKTEL					= "WORKTEL";
		private const string FIELD_MOBILETEL				= "MOBILETEL";
		private const string FIELD_EMAIL					= "EMAIL";
		private const string FIELD_PRIVACY					= "PRIVACY";
		private const string FIELD_NAME						= "NAME";
		private const string FIELD_AUTHORITY				= "AUTHORITY";
		private const string FIELD_CONCESSION				= "CONCESSION";
		private const string FIELD_GENDER					= "GENDER";
		private const string FIELD_GENDERCODE				= "GENDERCODE";
		private const string FIELD_RESIDENT					= "RESIDENT";
		private const string FIELD_ETHNICCODE				= "ETHNICCODE";
		private const string FIELD_PASSWORD					= "PASSWORD";
		private const string FIELD_ETHNICITY1				= "ETHNICITY1";
		private const string FIELD_ETHNICITY2				= "ETHNICITY2";
		private const string FIELD_NOTES					= "NOTES";
		private const string FIELD_AUTHLEVEL				= "AUTHLEVEL";
		private const string FIELD_VERIFIEDDATE				= "VERIFIEDDATE";
		private const string FIELD_EXPIRYDATE				= "EXPIRYDATE";
		private const string FIELD_AGEVERIFIED				= "AGEVERIFIED";
		private const string FIELD_STUDENT					= "STUDENT";
		private const string FIELD_SPECIALNEEDSCODE			= "SPECIALNEEDSCODE";
		private const string FIELD_MOBILITYCODE				= "MOBILITYCODE";
		private const string FIELD_UNEMPLOYED				= "UNEMPLOYED";
		private const string FIELD_INCOMELEVELCODE			= "INCOMELEVELCODE";
		private const string FIELD_STUDENTEXPIRYDATE		= "STUDENTEXPIRYDATE";
		private const string FIELD_MOBILITYEXPIRYDATE		= "MOBILITYEXPIRYDATE";
		private const string FIELD_UNEMPLOYMENTEXPIRYDATE	= "UNEMPLOYMENTEXPIRYDATE";
		private const string FIELD_INCOMELEVELEXPIRYDATE	= "INCOMELEVELEXPIRYDATE";
		private const string FIELD_ALLERGIES				= "ALLERGIES";
		private const string FIELD_BLOODGROUP				= "BLOODGROUP";
		private const string FIELD_SERIOUSILLNESS			= "SERIOUSILLNESS";
		private const string FIELD_NHSNUMBER				= "NHSNUMBER";
		private const string FIELD_PRACTICE					= "PRACTICE";

		#endregion

		#region Events

		/// <summary>
		/// These field-like overrides give this class its own backing delegates, which the scan
		/// methods below raise.
		/// </summary>
		public override event BarcodeReceivedHandler OnBarcodeReceived;
		public override event SmartcardReceivedHandler OnSmartcardReceived;
		public override event BarcodeErrorHandler OnBarcodeError;
		public override event SmartcardErrorHandler OnSmartcardError;

		#endregion

		#region Private variables

		/// <summary>
		/// Set only while RequestSmartcardScan runs and reset to null in its finally block;
		/// AddProgress takes null to mean no progress is shown.
		/// </summary>
		private frmProgress m_frmProgress;

		#endregion

		#region IDevice Implementation

		/// <summary>
		/// Checks that the reader component can be created; the instance is discarded at once.
		/// </summary>
		public void DeviceInitialize()
		{
			try
			{
				Activator.CreateInstance(Type.GetType(PROG_ID));
			}
			catch
			{
				// Any failure, including Type.GetType returning null for an unknown name (which
				// makes CreateInstance throw), becomes this one exception, and the original is
				// dropped.
				throw new DriverInitialisationFailure("Could not detect Fujitsu ActiveX DLL.");
			}
			finally
			{
				// Forcing a collection and waiting for finalizers lets the discarded instance be
				// finalized before the call returns, instead of at some later collection.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}
    
		/// <summary>
		/// No shutdown work is done: each scan creates its own reader in a local variable, so
		/// nothing is held between calls.
		/// </summary>
		public void DeviceTerminate()
		{
		}

		public void DeviceTest()
		{
		}

		#endregion

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_FUJITSU;
		}

    public override string GetDeviceDetails()
		{
			return Strings.DETAILS_FUJITSU;
		}

    /// <summary>
    /// Reads only the card id. It presents no PIN and creates no progress form of its own.
    /// </summary>
    public override void RequestBarcodeScan()
    {
      var smartcardId = string.Empty;
      try
      {
        var objectType = Type.GetType(PROG_ID);
        var reader = Activator.CreateInstance(objectType);
        smartcardId = GetField(FIELD_SMARTCARDID, objectType, reader);
        reader = null;
        objectType = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
      catch (Exception ex)
      {
        // An exception raises OnBarcodeError with its message and returns, so the empty-id check
        // below is skipped.
        if (OnBarcodeError != null)
          OnBarcodeError(this, new BarcodeErrorEventArgs(this, ex.Message));
        return;
      }

      // An empty id, which GetField also returns for a null item, is reported as an error with an
      // empty message instead of as a barcode.
      if (smartcardId == string.Empty)
      {
        if (OnBarcodeError != null)
          OnBarcodeError(this, new BarcodeErrorEventArgs(this, string.Empty));
      }
      else
      {
        if (OnBarcodeReceived != null)
          OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, smartcardId));
      }
    }
    
    /// <summary>
    /// Builds the full card record. Each local starts as empty or DateTime.MinValue and the reader
    /// fills them in order. Only a read that completes all fifty items and returns a non-empty id
    /// raises OnSmartcardReceived.
    /// </summary>
    public override void RequestSmartcardScan()
    {
      var smartcardId			= "";
      var cardNumber			= "";
      var surname				= "";
      var title					= "";
      var foreNames				= "";
      var middleInitials		= "";
      var dob					= DateTime.MinValue;
      var houseName				= "";
      var subDwelling			= "";
      var streetName			= "";
      var locality				= "";
      var postTown				= "";
      var county				= "";
      var postCode				= "";
      var addressValid			= "";
      var district				= "";
      var homeTel				= "";
      var workTel				= "";
      var mobileTel				= "";
      var email					= "";
      var privacy				= "";
      var name					= "";
      var authority				= "";
      var concession			= "";
      var gender				= "";
      var genderCode			= "";
      var resident				= "";
      var ethnicCode			= "";
      var password				= "";
      var ethnicity1			= "";
      var ethnicity2			= "";
      var notes					= "";
      var authLevel				= "";
      var verifieddate			= DateTime.MinValue;
      var expiryDate			= DateTime.MinValue;
      var ageVerified			= "";
      var student				= "";
      var specialNeedsCode		= "";
      var mobilityCode			= "";
      var unemployed			= "";
      var incomeLevelCode		= "";
      var studentExpiryDate		= DateTime.MinValue;
      var mobilityExpiryDate	= DateTime.MinValue;
      var unemploymentExpiryDate= DateTime.MinValue;
      var incomeLevelExpiryDate	= DateTime.MinValue;
      var allergies				= "";
      var bloodGroup			= "";
      var seriousIllness		= "";
      var nhsNumber				= "";
      var practice				= "";
      Type objectType;
      object reader;

      try
      {
        m_frmProgress = new frmProgress();
        m_frmProgress.MainText = Strings.FUJITSU_PROGRESS_MAIN;
        // Matches the 52 AddProgress calls in this method, so the bar is full after the last item.
        m_frmProgress.Maximum = ROUGH_FIELD_COUNT;
        m_frmProgress.Show();
        AddProgress(Strings.FUJITSU_PROGRESS_CONNECTING);
        // A fresh reader is created for each scan and dropped in the finally block.
        objectType = Type.GetType(PROG_ID);
        reader = Activator.CreateInstance(objectType);
        // The PIN setting is presented before the first field is read.
        PresentPin(Pin, objectType, reader);
        smartcardId			= GetField(FIELD_SMARTCARDID, objectType, reader);
        cardNumber			= GetField(FIELD_CARDNO, objectType, reader);
        surname				= GetField(FIELD_SURNAME, objectType, reader);
        title					= GetField(FIELD_TITLE, objectType, reader);
        foreNames			= GetField(FIELD_FORENAMES, objectType, reader);
        middleInitials		= GetField(FIELD_INITIALS, objectType, reader);
        // Dates go through GetFieldDate. An empty item gives the default DateTime, which equals
        // DateTime.MinValue, so callers cannot tell it apart from the initial value.
        dob					= GetFieldDate(FIELD_DOB, objectType, reader);
        houseName			= GetField(FIELD_HOUSENUMBER, objectType, reader);
        subDwelling			= GetField(FIELD_SUBDWELLING, objectType, reader);
        streetName			= GetField(FIELD_STREETNAME, objectType, reader);
        locality				= GetField(FIELD_LOCALITY, objectType, reader);
        postTown				= GetField(FIELD_POSTTOWN, objectType, reader);
        county				= GetField(FIELD_COUNTY, objectType, reader);
        postCode				= GetField(FIELD_POSTCODE, objectType, reader);
        addressValid		= GetField(FIELD_ADDRESSVALID, objectType, reader);
        district				= GetField(FIELD_DISTRICT, objectType, reader);
        homeTel				= GetField(FIELD_HOMETEL, objectType, reader);
        workTel				= GetField(FIELD_WORKTEL, objectType, reader);
        mobileTel				= GetField(FIELD_MOBILETEL, objectType, reader);
        email					= GetField(FIELD_EMAIL, objectType, reader);
        privacy				= GetField(FIELD_PRIVACY, objectType, reader);
        name					= GetField(FIELD_NAME, objectType, reader);
        authority				= GetField(FIELD_AUTHORITY, objectType, reader);
        concession			= GetField(FIELD_CONCESSION, objectType, reader);
        gender				= GetField(FIELD_GENDER, objectType, reader);
        genderCode			= GetField(FIELD_GENDERCODE, objectType, reader);
        resident				= GetField(FIELD_RESIDENT, objectType, reader);
        ethnicCode			= GetField(FIELD_ETHNICCODE, objectType, reader);
        password				= GetField(FIELD_PASSWORD, objectType, reader);
        ethnicity1			= GetField(FIELD_ETHNICITY1, objectType, reader);
        ethnicity2			= GetField(FIELD_ETHNICITY2, objectType, reader);
        notes					= GetField(FIELD_NOTES, objectType, reader);
        authLevel				= GetField(FIELD_AUTHLEVEL, objectType, reader);
        verifieddate		= GetFieldDate(FIELD_VERIFIEDDATE, objectType, reader);
        expiryDate			= GetFieldDate(FIELD_EXPIRYDATE, objectType, reader);
        ageVerified			= GetField(FIELD_AGEVERIFIED, objectType, reader);
        student				= GetField(FIELD_STUDENT, objectType, reader);
        specialNeedsCode		= GetField(FIELD_SPECIALNEEDSCODE, objectType, reader);
        mobilityCode			= GetField(FIELD_MOBILITYCODE, objectType, reader);
        unemployed			= GetField(FIELD_UNEMPLOYED, objectType, reader);
        incomeLevelCode		= GetField(FIELD_INCOMELEVELCODE, objectType, reader);
        studentExpiryDate		= GetFieldDate(FIELD_STUDENTEXPIRYDATE, objectType, reader);
        mobilityExpiryDate	= GetFieldDate(FIELD_MOBILITYEXPIRYDATE, objectType, reader);
        unemploymentExpiryDate= GetFieldDate(FIELD_UNEMPLOYMENTEXPIRYDATE, objectType, reader);
        incomeLevelExpiryDate	= GetFieldDate(FIELD_INCOMELEVELEXPIRYDATE, objectType, reader);
        allergies				= GetField(FIELD_ALLERGIES, objectType, reader);
        bloodGroup			= GetField(FIELD_BLOODGROUP, objectType, reader);
        seriousIllness		= GetField(FIELD_SERIOUSILLNESS, objectType, reader);
        nhsNumber				= GetField(FIELD_NHSNUMBER, objectType, reader);
        practice				= GetField(FIELD_PRACTICE, objectType, reader);

      }
      catch (Exception ex)
      {
        // One failing item abandons the whole record. This handler runs while the progress form is
        // still open; the finally block closes it only after the event returns.
        if (OnSmartcardError != null)
          OnSmartcardError(this, new SmartcardErrorEventArgs(this, ex.Message));
        return;
      }
      finally
      {
        // Runs both on success and after the catch returns. It closes the form and resets the
        // field that AddProgress checks.
        reader = null;
        objectType = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        m_frmProgress.Close();
        m_frmProgress.Dispose();
        m_frmProgress = null;
      }


      // Events here are raised after the form has closed. A record whose card id came back empty
      // is reported as an error with an empty message, even if other items were read.
      if (smartcardId == string.Empty)
      {
        if (OnSmartcardError != null)
          OnSmartcardError(this, new SmartcardErrorEventArgs(this, string.Empty));
      }
      else
      {
        if (OnSmartcardReceived != null)
          OnSmartcardReceived(this, new SmartcardReceivedEventArgs(this, smartcardId,
            cardNumber,
            surname,
            title,
            foreNames,
            middleInitials,
            dob,
            houseName,
            subDwelling,
            streetName,
            locality,
            postTown,
            county,
            postCode,
            addressValid,
            district,
            homeTel,
            workTel,
            mobileTel,
            email,
            privacy,
            name,
            authority,
            concession,
            gender,
            genderCode,
            resident,
            ethnicCode,
            password,
            ethnicity1,
            ethnicity2,
            notes,
            authLevel,
            verifieddate,
            expiryDate,
            ageVerified,
            student,
            specialNeedsCode,
            mobilityCode,
            unemployed,
            incomeLevelCode,
            studentExpiryDate,
            mobilityExpiryDate,
            unemploymentExpiryDate,
            incomeLevelExpiryDate,
            allergies,
            bloodGroup,
            seriousIllness,
            nhsNumber,
            practice));
      }  
    }

    /// <summary>
    /// Advances the progress bar, shows the item name, then invokes GetDataItem with that name. The
    /// result is cast to string, so a non-string return throws InvalidCastException and aborts the
    /// caller's read; a null result becomes an empty string.
    /// </summary>
    private string GetField(string fieldname, Type type, object reader)
		{
			AddProgress(Strings.FUJITSU_PROGRESS_FIELD.Format(fieldname));
			var parms = new object[]{fieldname};
			var ret = (string)type.InvokeMember(METHOD_GETDATAITEM, BindingFlags.InvokeMethod, null, reader, parms, CultureInfo.CurrentCulture);
			return ret ?? string.Empty;
		}

    /// <summary>
    /// Parses a date by fixed positions: characters 0-1 give the day, 3-4 the month and 6-9 the
    /// year, and the separators are ignored. For example "25/12/1980" gives day 25, month 12, year
    /// 1980. A non-empty value shorter than ten characters makes Substring throw, which also aborts
    /// the card read.
    /// </summary>
    private DateTime GetFieldDate(string fieldname, Type type, object reader)
		{
			var dateField = GetField(fieldname, type, reader);
			// An empty item gives the default DateTime (1 January of year 1) instead of an
			// exception.
			if (dateField.Length == 0)
				return new DateTime();

			var strYear = dateField.Substring(6,4);
			var strMonth = dateField.Substring(3,2);
			var strDay = dateField.Substring(0,2);
			var year = 0;
			var month = 0;
			var day = 0;

			// A parse failure is swallowed here. The part that failed and any parts not yet
			// converted stay at zero.
			try
			{
				year = Convert.ToInt32(strYear,CultureInfo.CurrentCulture);
				month = Convert.ToInt32(strMonth,CultureInfo.CurrentCulture);
				day = Convert.ToInt32(strDay,CultureInfo.CurrentCulture); 
			}
			catch
			{ }

			// A zero year, month or day makes this constructor throw, so an unparsable date still
			// aborts the card read. Values are taken in the Gregorian calendar, as the card holds them.
			return new DateTime(year, month, day, 
				new GregorianCalendar());
		}

		/// <summary>
		/// Sends the PIN through the reader's PresentPin method. If the reader throws, the
		/// exception propagates and the scan ends before any item is read.
		/// </summary>
		private void PresentPin(string pin, Type type, object reader)
		{
			AddProgress(Strings.FUJITSU_PROGRESS_PIN);
			var oParms = new object[]{pin};
			type.InvokeMember(METHOD_PRESENTPIN, BindingFlags.InvokeMethod, null, reader, oParms, CultureInfo.CurrentCulture);
		}

    /// <summary>
    /// Advances the progress form by one step and shows the given text; does nothing when no form
    /// exists.
    /// </summary>
    private void AddProgress(string subtext)
		{
			if (m_frmProgress != null)
			{
				// The value is capped at Maximum, so steps beyond ROUGH_FIELD_COUNT leave the bar
				// full instead of pushing the value out of range.
				if (m_frmProgress.ProgressValue < m_frmProgress.Maximum)
					m_frmProgress.ProgressValue++;
				m_frmProgress.SubText = subtext;
			}
		}
	}
}
