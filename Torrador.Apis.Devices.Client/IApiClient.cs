namespace Torrador.Apis.Devices.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.0.7.0 (NJsonSchema v11.0.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IApiClient
    {
        System.Threading.Tasks.Task<AccessControlEntrySummaryResponse> AccessEntryAsync(AccessControlEntryRequest body);

        System.Threading.Tasks.Task<AccessControlEntrySummaryResponse> AccessEntryAsync(AccessControlEntryRequest body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<GateModel>> GetGatesAsync(System.Guid? workstationLocationGuid);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<GateModel>> GetGatesAsync(System.Guid? workstationLocationGuid, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<DeviceManagerConfigurationModel> GetDeviceManagerConfigurationAsync(System.Guid? locationGuid);

        System.Threading.Tasks.Task<DeviceManagerConfigurationModel> GetDeviceManagerConfigurationAsync(System.Guid? locationGuid, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<PaymentDeviceConfigurationModel> GetPaymentDeviceConfigurationAsync(System.Guid? locationGuid);

        System.Threading.Tasks.Task<PaymentDeviceConfigurationModel> GetPaymentDeviceConfigurationAsync(System.Guid? locationGuid, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ApplicationAboutModel> AboutAsync();

        System.Threading.Tasks.Task<ApplicationAboutModel> AboutAsync(System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<SetupResponseModel> SetupAsync(SetupRequestModel body);

        System.Threading.Tasks.Task<SetupResponseModel> SetupAsync(SetupRequestModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RefreshResponseModel> RefreshAsync(RefreshRequestModel body);

        System.Threading.Tasks.Task<RefreshResponseModel> RefreshAsync(RefreshRequestModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<LocaleSettingsModel> GetLocaleSettingsAsync();

        System.Threading.Tasks.Task<LocaleSettingsModel> GetLocaleSettingsAsync(System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<DisciplineWithLevelsModel>> GetDisciplinesAsync();

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<DisciplineWithLevelsModel>> GetDisciplinesAsync(System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<EnrolleeGradeModel> SetCompetencyGradeForEnrolleeOnSessionAsync(System.Guid enrolleeGuid, int sessionId, EnrolleeGradeModel body);

        System.Threading.Tasks.Task<EnrolleeGradeModel> SetCompetencyGradeForEnrolleeOnSessionAsync(System.Guid enrolleeGuid, int sessionId, EnrolleeGradeModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<EnrolleeMedicalConditionGroupModel>> GetEnrolleeMedicalConditionsAsync(System.Guid enrolleeGuid);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<EnrolleeMedicalConditionGroupModel>> GetEnrolleeMedicalConditionsAsync(System.Guid enrolleeGuid, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<CourseContactNoteResponseModel> CreateNoteForEnrolleeOnSessionAsync(System.Guid enrolleeGuid, int sessionId, EnrolleeNoteModel body);

        System.Threading.Tasks.Task<CourseContactNoteResponseModel> CreateNoteForEnrolleeOnSessionAsync(System.Guid enrolleeGuid, int sessionId, EnrolleeNoteModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<InstructorModel>> GetInstructorsForLocationAsync(System.Guid locationGuid);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<InstructorModel>> GetInstructorsForLocationAsync(System.Guid locationGuid, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<InstructorModel>> GetInstructorsByCourseStatusForLocationAsync(System.Guid? locationGuid, System.Collections.Generic.IEnumerable<int> courseStatuses);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<InstructorModel>> GetInstructorsByCourseStatusForLocationAsync(System.Guid? locationGuid, System.Collections.Generic.IEnumerable<int> courseStatuses, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task MarkReadyToMoveAsync(System.Guid enrolleeGuid, int courseId, int destinationLevelId);

        System.Threading.Tasks.Task MarkReadyToMoveAsync(System.Guid enrolleeGuid, int courseId, int destinationLevelId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<MoveAssessmentValidationResultModel> ValidateMoveAsync(System.Guid enrolleeGuid, int courseId, int destinationLevelId);

        System.Threading.Tasks.Task<MoveAssessmentValidationResultModel> ValidateMoveAsync(System.Guid enrolleeGuid, int courseId, int destinationLevelId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SessionCompetencyModel>> GetCompetenciesForSessionAsync(int sessionId);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SessionCompetencyModel>> GetCompetenciesForSessionAsync(int sessionId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<EnrolleeModel> GetEnrolleeForSessionAsync(int sessionId, System.Guid enrolleeGuid);

        System.Threading.Tasks.Task<EnrolleeModel> GetEnrolleeForSessionAsync(int sessionId, System.Guid enrolleeGuid, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateAttendanceStatusAsync(int sessionId, System.Guid enrolleeGuid, int statusId);

        System.Threading.Tasks.Task UpdateAttendanceStatusAsync(int sessionId, System.Guid enrolleeGuid, int statusId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SessionEnrolleeNote>> GetNotesForEnrolleeOnSessionAsync(System.Guid enrolleeGuid, int sessionId);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SessionEnrolleeNote>> GetNotesForEnrolleeOnSessionAsync(System.Guid enrolleeGuid, int sessionId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<EnrolleeModel>> GetEnrolleesForSessionAsync(int sessionId);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<EnrolleeModel>> GetEnrolleesForSessionAsync(int sessionId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SessionModel>> GetSessionsForInstructorOnDateAsync(System.Guid instructorGuid, System.DateTimeOffset date);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SessionModel>> GetSessionsForInstructorOnDateAsync(System.Guid instructorGuid, System.DateTimeOffset date, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<SessionModel> GetSessionByIdAsync(int sessionId);

        System.Threading.Tasks.Task<SessionModel> GetSessionByIdAsync(int sessionId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<BarcodeProcessTypeResponseModel> GetBarcodeProcessTypeAsync(BarcodeProcessTypeRequestModel body);

        System.Threading.Tasks.Task<BarcodeProcessTypeResponseModel> GetBarcodeProcessTypeAsync(BarcodeProcessTypeRequestModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<int> SaveCardPaymentAsync(CardPaymentModel body);

        System.Threading.Tasks.Task<int> SaveCardPaymentAsync(CardPaymentModel body, System.Threading.CancellationToken cancellationToken);
    }
}
