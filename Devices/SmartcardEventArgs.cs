using System;

namespace Torrador.DeviceManager.Devices
{
    /// <summary>
    /// The holder's details read from a smartcard, field by field as the reader gives them.
    /// </summary>
    public class SmartcardReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// There are fifty-one positional parameters, almost all strings. The reader's call must
        /// match this order exactly, because two swapped strings compile without warning and land
        /// in the wrong properties.
        /// </summary>
        public SmartcardReceivedEventArgs(Device device,
            string smartcardId,
            string cardholderNumber,
            string surname,
            string title,
            string forenames,
            string initials,
            DateTime dob,
            string houseNumber,
            string subdwelling,
            string streetName,
            string locality,
            string postTown,
            string county,
            string postcode,
            string addressValid,
            string district,
            string homeTel,
            string workTel,
            string mobileTel,
            string email,
            string privacy,
            string name,
            string authority,
            string concession,
            string gender,
            string genderCode,
            string resident,
            string ethnicCode,
            string password,
            string ethnicity1,
            string ethnicity2,
            string notes,
            string authLevel,
            DateTime verifiedDate,
            DateTime expiryDate,
            string ageVerified,
            string student,
            string specialNeedsCode,
            string mobilityCode,
            string unemployed,
            string incomeLevelCode,
            DateTime studentExpiryDate,
            DateTime mobilityExpiryDate,
            DateTime unemploymentExpiryDate,
            DateTime incomeLevelExpiryDate,
            string allergies,
            string bloodgroup,
            string seriousIllness,
            string nhsnumber,
            string practice)
        {
            Device = device;
            SmartcardId = smartcardId;
            CardholderNumber = cardholderNumber;
            Surname = surname;
            Title = title;
            Forenames = forenames;
            Initials = initials;
            // DOB and the other dates are non-nullable DateTime values. A date the card lacks can
            // only appear as default(DateTime), 01/01/0001.
            DOB = dob;
            HouseNumber = houseNumber;
            Subdwelling = subdwelling;
            StreetName = streetName;
            Locality = locality;
            PostTown = postTown;
            County = county;
            Postcode = postcode;
            // AddressValid, AgeVerified, Student and Unemployed are strings passed as the reader
            // gives them, not bools. They must be parsed before they are tested.
            AddressValid = addressValid;
            District = district;
            HomeTel = homeTel;
            WorkTel = workTel;
            MobileTel = mobileTel;
            Email = email;
            Privacy = privacy;
            // Name is taken as given and is not built from Surname and Forenames, so the two may
            // differ.
            Name = name;
            Authority = authority;
            Concession = concession;
            Gender = gender;
            GenderCode = genderCode;
            Resident = resident;
            EthnicCode = ethnicCode;
            Password = password;
            Ethnicity1 = ethnicity1;
            Ethnicity2 = ethnicity2;
            Notes = notes;
            AuthLevel = authLevel;
            VerifiedDate = verifiedDate;
            ExpiryDate = expiryDate;
            AgeVerified = ageVerified;
            Student = student;
            SpecialNeedsCode = specialNeedsCode;
            MobilityCode = mobilityCode;
            Unemployed = unemployed;
            IncomeLevelCode = incomeLevelCode;
            // Each of these four expiry dates is set on its own and none is derived from
            // ExpiryDate.
            StudentExpiryDate = studentExpiryDate;
            MobilityExpiryDate = mobilityExpiryDate;
            UnemploymentExpiryDate = unemploymentExpiryDate;
            IncomeLevelExpiryDate = incomeLevelExpiryDate;
            Allergies = allergies;
            Bloodgroup = bloodgroup;
            SeriousIllness = seriousIllness;
            // The parameter is nhsnumber but the property is NHSNumber; only the casing differs.
            NHSNumber = nhsnumber;
            Practice = practice;
        }

        /// <summary>
        /// Every handler of one raise shares this instance, and the setters are public, so a change
        /// made in one handler is seen by the next.
        /// </summary>
        public Device Device { get; set; }
        public string SmartcardId { get; set; }
        public string CardholderNumber { get; set; }
        public string Surname { get; set; }
        public string Title { get; set; }
        public string Forenames { get; set; }
        public string Initials { get; set; }
        public DateTime DOB { get; set; }
        public string HouseNumber { get; set; }
        public string Subdwelling { get; set; }
        public string StreetName { get; set; }
        public string Locality { get; set; }
        public string PostTown { get; set; }
        public string County { get; set; }
        public string Postcode { get; set; }
        public string AddressValid { get; set; }
        public string District { get; set; }
        public string HomeTel { get; set; }
        public string WorkTel { get; set; }
        public string MobileTel { get; set; }
        public string Email { get; set; }
        public string Privacy { get; set; }
        public string Name { get; set; }
        public string Authority { get; set; }
        public string Concession { get; set; }
        public string Gender { get; set; }
        public string GenderCode { get; set; }
        public string Resident { get; set; }
        public string EthnicCode { get; set; }
        public string Password { get; set; }
        public string Ethnicity1 { get; set; }
        public string Ethnicity2 { get; set; }
        public string Notes { get; set; }
        public string AuthLevel { get; set; }
        public DateTime VerifiedDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string AgeVerified { get; set; }
        public string Student { get; set; }
        public string SpecialNeedsCode { get; set; }
        public string MobilityCode { get; set; }
        public string Unemployed { get; set; }
        public string IncomeLevelCode { get; set; }
        public DateTime StudentExpiryDate { get; set; }
        public DateTime MobilityExpiryDate { get; set; }
        public DateTime UnemploymentExpiryDate { get; set; }
        public DateTime IncomeLevelExpiryDate { get; set; }
        public string Allergies { get; set; }
        public string Bloodgroup { get; set; }
        public string SeriousIllness { get; set; }
        public string NHSNumber { get; set; }
        public string Practice { get; set; }
    }

    public class SmartcardErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Only a message is carried. The smartcard details are not included on error.
        /// </summary>
        public SmartcardErrorEventArgs(Device device, string message)
        {
            Device = device;
            Message = message;
        }

        public Device Device { get; set; }
        public string Message { get; set; }
    }
}
