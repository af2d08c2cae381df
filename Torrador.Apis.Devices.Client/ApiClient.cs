using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Torrador.Apis.Devices.Client
{
    /// <summary>
    /// The devices API over HTTP with JSON bodies. Every call goes through SendAsync; a reply that is
    /// not a success throws ApiException, or ApiException&lt;ApiErrorResponse&gt; when the body is the
    /// API's error response.
    /// </summary>
    public class ApiClient : IApiClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// An empty or null baseUrl leaves paths relative, and HttpClient then needs its own
        /// BaseAddress. This class never disposes the HttpClient.
        /// </summary>
        public ApiClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Every call has an overload without a token; it passes CancellationToken.None.
        /// </summary>
        public Task<AccessControlEntrySummaryResponse> AccessEntryAsync(AccessControlEntryRequest body) => AccessEntryAsync(body, CancellationToken.None);
        public Task<AccessControlEntrySummaryResponse> AccessEntryAsync(AccessControlEntryRequest body, CancellationToken cancellationToken)
            => SendAsync<AccessControlEntrySummaryResponse>(HttpMethod.Post, "api/access/entry", body, cancellationToken);

        public Task<ICollection<GateModel>> GetGatesAsync(Guid? workstationLocationGuid) => GetGatesAsync(workstationLocationGuid, CancellationToken.None);
        /// <summary>
        /// Query always adds the parameter, so a null Guid still sends it empty:
        /// "api/gates?workstationLocationGuid=".
        /// </summary>
        public Task<ICollection<GateModel>> GetGatesAsync(Guid? workstationLocationGuid, CancellationToken cancellationToken)
            => SendAsync<ICollection<GateModel>>(HttpMethod.Get, "api/gates" + Query("workstationLocationGuid", workstationLocationGuid), null, cancellationToken);

        public Task<DeviceManagerConfigurationModel> GetDeviceManagerConfigurationAsync(Guid? locationGuid) => GetDeviceManagerConfigurationAsync(locationGuid, CancellationToken.None);
        public Task<DeviceManagerConfigurationModel> GetDeviceManagerConfigurationAsync(Guid? locationGuid, CancellationToken cancellationToken)
            => SendAsync<DeviceManagerConfigurationModel>(HttpMethod.Get, "api/devicemanager/configuration" + Query("locationGuid", locationGuid), null, cancellationToken);

        public Task<PaymentDeviceConfigurationModel> GetPaymentDeviceConfigurationAsync(Guid? locationGuid) => GetPaymentDeviceConfigurationAsync(locationGuid, CancellationToken.None);
        public Task<PaymentDeviceConfigurationModel> GetPaymentDeviceConfigurationAsync(Guid? locationGuid, CancellationToken cancellationToken)
            => SendAsync<PaymentDeviceConfigurationModel>(HttpMethod.Get, "api/devicemanager/paymentdevice" + Query("locationGuid", locationGuid), null, cancellationToken);

        public Task<ApplicationAboutModel> AboutAsync() => AboutAsync(CancellationToken.None);
        public Task<ApplicationAboutModel> AboutAsync(CancellationToken cancellationToken)
            => SendAsync<ApplicationAboutModel>(HttpMethod.Get, "api/about", null, cancellationToken);

        public Task<SetupResponseModel> SetupAsync(SetupRequestModel body) => SetupAsync(body, CancellationToken.None);
        public Task<SetupResponseModel> SetupAsync(SetupRequestModel body, CancellationToken cancellationToken)
            => SendAsync<SetupResponseModel>(HttpMethod.Post, "api/auth/setup", body, cancellationToken);

        public Task<RefreshResponseModel> RefreshAsync(RefreshRequestModel body) => RefreshAsync(body, CancellationToken.None);
        public Task<RefreshResponseModel> RefreshAsync(RefreshRequestModel body, CancellationToken cancellationToken)
            => SendAsync<RefreshResponseModel>(HttpMethod.Post, "api/auth/refresh", body, cancellationToken);

        public Task<LocaleSettingsModel> GetLocaleSettingsAsync() => GetLocaleSettingsAsync(CancellationToken.None);
        public Task<LocaleSettingsModel> GetLocaleSettingsAsync(CancellationToken cancellationToken)
            => SendAsync<LocaleSettingsModel>(HttpMethod.Get, "api/settings/locale", null, cancellationToken);

        public Task<ICollection<DisciplineWithLevelsModel>> GetDisciplinesAsync() => GetDisciplinesAsync(CancellationToken.None);
        public Task<ICollection<DisciplineWithLevelsModel>> GetDisciplinesAsync(CancellationToken cancellationToken)
            => SendAsync<ICollection<DisciplineWithLevelsModel>>(HttpMethod.Get, "api/disciplines", null, cancellationToken);

        public Task<EnrolleeGradeModel> SetCompetencyGradeForEnrolleeOnSessionAsync(Guid enrolleeGuid, int sessionId, EnrolleeGradeModel body) => SetCompetencyGradeForEnrolleeOnSessionAsync(enrolleeGuid, sessionId, body, CancellationToken.None);
        public Task<EnrolleeGradeModel> SetCompetencyGradeForEnrolleeOnSessionAsync(Guid enrolleeGuid, int sessionId, EnrolleeGradeModel body, CancellationToken cancellationToken)
            => SendAsync<EnrolleeGradeModel>(HttpMethod.Post, $"api/sessions/{sessionId}/enrollees/{enrolleeGuid}/grade", body, cancellationToken);

        public Task<ICollection<EnrolleeMedicalConditionGroupModel>> GetEnrolleeMedicalConditionsAsync(Guid enrolleeGuid) => GetEnrolleeMedicalConditionsAsync(enrolleeGuid, CancellationToken.None);
        public Task<ICollection<EnrolleeMedicalConditionGroupModel>> GetEnrolleeMedicalConditionsAsync(Guid enrolleeGuid, CancellationToken cancellationToken)
            => SendAsync<ICollection<EnrolleeMedicalConditionGroupModel>>(HttpMethod.Get, $"api/enrollees/{enrolleeGuid}/medicalconditions", null, cancellationToken);

        public Task<CourseContactNoteResponseModel> CreateNoteForEnrolleeOnSessionAsync(Guid enrolleeGuid, int sessionId, EnrolleeNoteModel body) => CreateNoteForEnrolleeOnSessionAsync(enrolleeGuid, sessionId, body, CancellationToken.None);
        public Task<CourseContactNoteResponseModel> CreateNoteForEnrolleeOnSessionAsync(Guid enrolleeGuid, int sessionId, EnrolleeNoteModel body, CancellationToken cancellationToken)
            => SendAsync<CourseContactNoteResponseModel>(HttpMethod.Post, $"api/sessions/{sessionId}/enrollees/{enrolleeGuid}/notes", body, cancellationToken);

        public Task<ICollection<InstructorModel>> GetInstructorsForLocationAsync(Guid locationGuid) => GetInstructorsForLocationAsync(locationGuid, CancellationToken.None);
        public Task<ICollection<InstructorModel>> GetInstructorsForLocationAsync(Guid locationGuid, CancellationToken cancellationToken)
            => SendAsync<ICollection<InstructorModel>>(HttpMethod.Get, $"api/locations/{locationGuid}/instructors", null, cancellationToken);

        public Task<ICollection<InstructorModel>> GetInstructorsByCourseStatusForLocationAsync(Guid? locationGuid, IEnumerable<int> courseStatuses) => GetInstructorsByCourseStatusForLocationAsync(locationGuid, courseStatuses, CancellationToken.None);
        /// <summary>
        /// The "&amp;" pieces rely on Query having already added "?". A null courseStatuses throws
        /// before any request. For example, a null Guid with statuses 1 and 3 gives
        /// "api/instructors?locationGuid=&amp;courseStatuses=1&amp;courseStatuses=3".
        /// </summary>
        public Task<ICollection<InstructorModel>> GetInstructorsByCourseStatusForLocationAsync(Guid? locationGuid, IEnumerable<int> courseStatuses, CancellationToken cancellationToken)
            => SendAsync<ICollection<InstructorModel>>(HttpMethod.Get, "api/instructors" + Query("locationGuid", locationGuid) + string.Concat(courseStatuses.Select(s => "&courseStatuses=" + s)), null, cancellationToken);

        public Task MarkReadyToMoveAsync(Guid enrolleeGuid, int courseId, int destinationLevelId) => MarkReadyToMoveAsync(enrolleeGuid, courseId, destinationLevelId, CancellationToken.None);
        /// <summary>
        /// This is the same route as ValidateMoveAsync: POST marks the move, GET only validates it.
        /// No body is sent, and any reply is parsed as object and dropped.
        /// </summary>
        public Task MarkReadyToMoveAsync(Guid enrolleeGuid, int courseId, int destinationLevelId, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Post, $"api/enrollees/{enrolleeGuid}/courses/{courseId}/move/{destinationLevelId}", null, cancellationToken);

        public Task<MoveAssessmentValidationResultModel> ValidateMoveAsync(Guid enrolleeGuid, int courseId, int destinationLevelId) => ValidateMoveAsync(enrolleeGuid, courseId, destinationLevelId, CancellationToken.None);
        public Task<MoveAssessmentValidationResultModel> ValidateMoveAsync(Guid enrolleeGuid, int courseId, int destinationLevelId, CancellationToken cancellationToken)
            => SendAsync<MoveAssessmentValidationResultModel>(HttpMethod.Get, $"api/enrollees/{enrolleeGuid}/courses/{courseId}/move/{destinationLevelId}", null, cancellationToken);

        public Task<ICollection<SessionCompetencyModel>> GetCompetenciesForSessionAsync(int sessionId) => GetCompetenciesForSessionAsync(sessionId, CancellationToken.None);
        public Task<ICollection<SessionCompetencyModel>> GetCompetenciesForSessionAsync(int sessionId, CancellationToken cancellationToken)
            => SendAsync<ICollection<SessionCompetencyModel>>(HttpMethod.Get, $"api/sessions/{sessionId}/competencies", null, cancellationToken);

        public Task<EnrolleeModel> GetEnrolleeForSessionAsync(int sessionId, Guid enrolleeGuid) => GetEnrolleeForSessionAsync(sessionId, enrolleeGuid, CancellationToken.None);
        public Task<EnrolleeModel> GetEnrolleeForSessionAsync(int sessionId, Guid enrolleeGuid, CancellationToken cancellationToken)
            => SendAsync<EnrolleeModel>(HttpMethod.Get, $"api/sessions/{sessionId}/enrollees/{enrolleeGuid}", null, cancellationToken);

        public Task UpdateAttendanceStatusAsync(int sessionId, Guid enrolleeGuid, int statusId) => UpdateAttendanceStatusAsync(sessionId, enrolleeGuid, statusId, CancellationToken.None);
        public Task UpdateAttendanceStatusAsync(int sessionId, Guid enrolleeGuid, int statusId, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Put, $"api/sessions/{sessionId}/enrollees/{enrolleeGuid}/attendance/{statusId}", null, cancellationToken);

        public Task<ICollection<SessionEnrolleeNote>> GetNotesForEnrolleeOnSessionAsync(Guid enrolleeGuid, int sessionId) => GetNotesForEnrolleeOnSessionAsync(enrolleeGuid, sessionId, CancellationToken.None);
        public Task<ICollection<SessionEnrolleeNote>> GetNotesForEnrolleeOnSessionAsync(Guid enrolleeGuid, int sessionId, CancellationToken cancellationToken)
            => SendAsync<ICollection<SessionEnrolleeNote>>(HttpMethod.Get, $"api/sessions/{sessionId}/enrollees/{enrolleeGuid}/notes", null, cancellationToken);

        public Task<ICollection<EnrolleeModel>> GetEnrolleesForSessionAsync(int sessionId) => GetEnrolleesForSessionAsync(sessionId, CancellationToken.None);
        public Task<ICollection<EnrolleeModel>> GetEnrolleesForSessionAsync(int sessionId, CancellationToken cancellationToken)
            => SendAsync<ICollection<EnrolleeModel>>(HttpMethod.Get, $"api/sessions/{sessionId}/enrollees", null, cancellationToken);

        public Task<ICollection<SessionModel>> GetSessionsForInstructorOnDateAsync(Guid instructorGuid, DateTimeOffset date) => GetSessionsForInstructorOnDateAsync(instructorGuid, date, CancellationToken.None);
        /// <summary>
        /// The "s" pattern gives yyyy-MM-ddTHH:mm:ss in the value's own clock. The offset and
        /// fractions of a second are dropped, and the colons are escaped.
        /// </summary>
        public Task<ICollection<SessionModel>> GetSessionsForInstructorOnDateAsync(Guid instructorGuid, DateTimeOffset date, CancellationToken cancellationToken)
            => SendAsync<ICollection<SessionModel>>(HttpMethod.Get, $"api/instructors/{instructorGuid}/sessions?date={Uri.EscapeDataString(date.ToString("s"))}", null, cancellationToken);

        public Task<SessionModel> GetSessionByIdAsync(int sessionId) => GetSessionByIdAsync(sessionId, CancellationToken.None);
        public Task<SessionModel> GetSessionByIdAsync(int sessionId, CancellationToken cancellationToken)
            => SendAsync<SessionModel>(HttpMethod.Get, $"api/sessions/{sessionId}", null, cancellationToken);

        public Task<BarcodeProcessTypeResponseModel> GetBarcodeProcessTypeAsync(BarcodeProcessTypeRequestModel body) => GetBarcodeProcessTypeAsync(body, CancellationToken.None);
        public Task<BarcodeProcessTypeResponseModel> GetBarcodeProcessTypeAsync(BarcodeProcessTypeRequestModel body, CancellationToken cancellationToken)
            => SendAsync<BarcodeProcessTypeResponseModel>(HttpMethod.Post, "api/access/barcodeprocesstype", body, cancellationToken);

        public Task<int> SaveCardPaymentAsync(CardPaymentModel body) => SaveCardPaymentAsync(body, CancellationToken.None);
        /// <summary>
        /// An empty success body yields 0 here rather than an error.
        /// </summary>
        public Task<int> SaveCardPaymentAsync(CardPaymentModel body, CancellationToken cancellationToken)
            => SendAsync<int>(HttpMethod.Post, "api/payments/card", body, cancellationToken);

        private static string Query(string name, Guid? value)
        {
            // Guid.ToString gives the 36-character hyphenated form, which needs no escaping.
            return "?" + name + "=" + (value.HasValue ? value.Value.ToString() : "");
        }

        /// <summary>
        /// The one request path: JSON body out, JSON result back.
        /// </summary>
        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken)
        {
            // Trimming keeps exactly one slash: base values "x/" and "x" both give "x/api/about".
            var url = string.IsNullOrEmpty(_baseUrl) ? path : _baseUrl.TrimEnd('/') + "/" + path;

            using (var request = new HttpRequestMessage(method, url))
            {
                // Calls without a body send no content and so no Content-Type.
                if (body != null)
                {
                    request.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }

                // ConfigureAwait(false) means the rest of this method may run off the UI thread.
                // WinForms callers must marshal back before touching controls.
                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status check so that it can go into the
                    // exception.
                    var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var status = (int)response.StatusCode;

                    if (!response.IsSuccessStatusCode)
                    {
                        ApiErrorResponse error = null;

                        // A body that is not JSON is ignored here and ends in the plain
                        // ApiException.
                        try
                        {
                            // A null text would throw ArgumentNullException, which the catch below
                            // does not take.
                            error = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiErrorResponse>(text ?? "");
                        }
                        catch (Newtonsoft.Json.JsonException)
                        {
                        }

                        // A JSON body with neither Code nor Message, such as "{}", is not treated
                        // as an error response.
                        if (error != null && (error.Code != null || error.Message != null))
                        {
                            // Without a Message the text falls back to the status, e.g. "HTTP
                            // 404".
                            throw new ApiException<ApiErrorResponse>(error.Message ?? "HTTP " + status, status, text, error, null);
                        }

                        throw new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, text, null);
                    }

                    // An empty or whitespace success body gives default(T): null for reference
                    // types and 0 for int. Callers must allow for that.
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return default(T);
                    }

                    try
                    {
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(text);
                    }
                    catch (Newtonsoft.Json.JsonException ex)
                    {
                        // The JSON exception is kept as the inner exception, and the raw text is
                        // kept for diagnosis.
                        throw new ApiException("Could not deserialize the response body.", status, text, ex);
                    }
                }
            }
        }
    }
}
