namespace Torrador.Apis.Devices.Client
{
    /// <summary>
    /// Newtonsoft writes enums as their numbers by default, so these values must not be renumbered.
    /// </summary>
    public enum DeviceType
    {
        Course = 1,
        DeviceManager = 2
    }

    /// <summary>
    /// SendAsync treats an error body as this type only when Code or Message is set.
    /// </summary>
    public class ApiErrorResponse
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class SetupRequestModel
    {
        public string SetupJwt { get; set; }
    }

    public class RefreshRequestModel
    {
        public System.Guid RefreshToken { get; set; }
    }

    /// <summary>
    /// This type has no members, so Newtonsoft drops every field of the reply by default.
    /// </summary>
    public class LocaleSettingsModel
    {
    }

    public class DeviceManagerConfigurationModel
    {
        public string WebSocketPort { get; set; }
        public string WebSocketAllowedOrigin { get; set; }
        public bool BrowserConnectionEnabled { get; set; }
        /// <summary>
        /// Null when the configuration gives no limit.
        /// </summary>
        public int? MaxMessageSizeLimit { get; set; }
    }

    public class GateModel
    {
        public int GateNumber { get; set; }
        public bool IsExitGate { get; set; }
    }

    public class AccessControlEntryRequest
    {
        public System.Guid WorkstationLocationGuid { get; set; }
        public string Barcode { get; set; }
        public int? GateNumber { get; set; }
        public bool IsMemberNo { get; set; }
    }

    public class AccessControlEntrySummaryResponse
    {
        public bool EntryAllowed { get; set; }
        public bool HideNotification { get; set; }
        public string NotificationTitle { get; set; }
        public string NotificationMessage { get; set; }
        public string EntryNote { get; set; }
        public string DetailsJson { get; set; }
        public bool ReleaseGateImmediately { get; set; }
        public string Message { get; set; }
    }

    public class BarcodeProcessTypeRequestModel
    {
        public System.Guid WorkstationLocationGuid { get; set; }
        public string Barcode { get; set; }
        public int? GateNumber { get; set; }
    }

    public class BarcodeProcessTypeResponseModel
    {
        public bool IsAccessControl { get; set; }
        public bool GateNumberNeeded { get; set; }
        public int? OwnerType { get; set; }
        public int? OwnerId { get; set; }
    }

    public class CardPaymentModel
    {
        public bool Approved { get; set; }
        public string AuthCode { get; set; }
        public string DeviceType { get; set; }
        public bool IsRecovered { get; set; }
        public string MerchantRef { get; set; }
        public string OrderId { get; set; }
        public string TerminalId { get; set; }
        /// <summary>
        /// Null when the payment carries no total.
        /// </summary>
        public double? Total { get; set; }
        public string TranContents { get; set; }
        public System.DateTime? TranDate { get; set; }
        public string TranNo { get; set; }
        public string TranType { get; set; }
        public System.Guid WorkstationLocationGuid { get; set; }
    }

    // Models of the course application's calls, which this program does not make.
    public class ApplicationAboutModel { }
    /// <summary>
    /// These types have no members either, so their replies deserialize to empty objects.
    /// </summary>
    public class DisciplineWithLevelsModel { }
    public class EnrolleeGradeModel { }
    public class EnrolleeMedicalConditionGroupModel { }
    public class CourseContactNoteResponseModel { }
    public class EnrolleeNoteModel { }
    public class InstructorModel { }
    public class EnrolleeModel { }
    public class MoveAssessmentValidationFailure { }
}
