/*
 * Wraps the device API for one workstation: registering with a setup token, keeping the access
 * token fresh, and forwarding swipes, barcode lookups, settings and payment calls. The
 * registration record lives in the configuration service, and the methods that need it reread it
 * on every call instead of caching it. RegisterDeviceAsync must succeed before the
 * registration-dependent calls, and InitializeSettingsAsync must run before the settings
 * properties hold server values. Every catch block rethrows, so failures always reach the caller.
 */
using Torrador.Apis.Devices.Client;
using Torrador.DeviceManager.Shared.Extensions;
using Microsoft.VisualStudio.Threading;
using System.Net.Http.Headers;

namespace Torrador.DeviceManager.Shared.TorradorDevice
{
    public class TorradorDeviceService : ITorradorDeviceService
    {
        /// <summary>
        /// Fallback port used by InitializeSettingsAsync when the server's WebSocketPort text does
        /// not parse as an int.
        /// </summary>
        private const int DefaultWebSocketPort = 40789;
        private readonly ITorradorDeviceConfigurationService _torradorDeviceConfigurationService;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Shared client for every call except registration, which builds its own client around the
        /// setup token.
        /// </summary>
        private readonly IApiClient _apiClient;
        private readonly string _apiUrl;
        /// <summary>
        /// Path handed to SharedUtilities.AddToLogFile by each logging catch block.
        /// </summary>
        private readonly string _logFile;

        public event AsyncEventHandler<DateTime> OnTokenRefresh;

        public TorradorDeviceService(ITorradorDeviceConfigurationService torradorDeviceConfigurationService, string apiUrl, string logFile)
        {
            _torradorDeviceConfigurationService = torradorDeviceConfigurationService;
            _apiUrl = apiUrl;
            _logFile = logFile;

            _httpClientFactory = new HttpClientFactory(_torradorDeviceConfigurationService);
            // Built once here from the factory that was given the configuration service. All
            // non-registration calls in this class go through this single client.
            _apiClient = new ApiClient("", _httpClientFactory.CreateHttpClient(_apiUrl));
        }

        /// <summary>
        /// Probes the API with a locale-settings request and returns true when it succeeds. A
        /// failure never yields false: it is logged and rethrown, so the negative answer arrives as
        /// an exception.
        /// </summary>
        public async Task<bool> IsDeviceActiveAsync()
        {
            try
            {
                await _apiClient.GetLocaleSettingsAsync();
                return true;
            }
            catch (ApiException<ApiErrorResponse> ex)
            {
                // The typed exception carries a parsed error body, so GetErrorMessage formats its
                // code and message. The later handlers can only log a status code or a plain
                // message.
                SharedUtilities.AddToLogFile(_logFile, $"Failed to check device status. Error: {ex.GetErrorMessage()}");
                throw;
            }
            catch (ApiException ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Failed to check device status. Error: {ex.StatusCode} - {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Failed to check device status. Error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Swaps the stored refresh token for a new access/refresh pair and stamps the local time.
        /// That timestamp drives RefreshTokenIfNeededAsync.
        /// </summary>
        public async Task RefreshTokenAsync()
        {
            try
            {
                TorradorDeviceConfigurationModel current = _torradorDeviceConfigurationService.GetRegisterationInfo();

                // This exception falls into the last catch below, so it is logged as a refresh
                // failure before being rethrown.
                if (current.RefreshToken is null)
                {
                    throw new Exception("No refresh token found to refresh");
                }

                RefreshRequestModel refreshRequest = new RefreshRequestModel()
                {
                    RefreshToken = current.RefreshToken.Value
                };

                var response = await _apiClient.RefreshAsync(refreshRequest);

                // DateTime.Now is local time, the same clock RefreshTokenIfNeededAsync compares
                // against. The save happens only after RefreshAsync succeeds, so a failed call
                // leaves the old tokens and timestamp in place.
                _torradorDeviceConfigurationService.UpdateRefreshToken(response.AccessJwt, response.RefreshToken, DateTime.Now);
            }
            catch(ApiException<ApiErrorResponse> ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Token refresh failure. Error: {ex.GetErrorMessage()}");
                throw;
            }
            catch (ApiException ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Token refresh failure. Error: {ex.StatusCode} - {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Token refresh failure {ex.Message}");
                throw;
            }
        }

        public TorradorDeviceConfigurationModel GetRegisterationInfo()
        {
           return _torradorDeviceConfigurationService.GetRegisterationInfo();
        }

        /// <summary>
        /// Turns a missing record into an exception. A stored record is returned even when its
        /// IsRegistered is false.
        /// </summary>
        public TorradorDeviceConfigurationModel GetRegisterationInfoOrThrow()
        {
            var registerationInfo = GetRegisterationInfo();

            if (registerationInfo == null)
                throw new Exception("Device is not registered");

            return registerationInfo;
        }

        /// <summary>
        /// Registers this machine with a one-time setup token. The server's answer must name a
        /// DeviceManager device linked to a workstation whose name equals currentMachineName
        /// ignoring case; for example, "FRONTDESK" matches "frontdesk". The record is saved only
        /// after every check passes, so a rejected token leaves any earlier registration untouched.
        /// </summary>
        public async Task RegisterDeviceAsync(string currentMachineName, string setupToken)
        {
            try
            {
                // A separate client from the registration factory method. The setup token is set
                // as its Bearer header before SetupAsync and is also sent in the request body.
                var client = _httpClientFactory.CreateHttpRegisterationClient(_apiUrl);
                var apiClient = new ApiClient("", client);

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", setupToken);

                SetupRequestModel request = new SetupRequestModel()
                {
                    SetupJwt = setupToken
                };

                var setupResponse = await apiClient.SetupAsync(request);

                if (setupResponse.DeviceTypeId != DeviceType.DeviceManager)
                {
                    throw new Exception("Wrong device type");
                }

                if(setupResponse.WorkstationLocationGuid is null)
                {
                    throw new Exception("Device not linked with any workstation");
                }

                // The blank check comes first so the Equals call below never runs on a null name.
                if (!setupResponse.WorkstationLocationName.ContainsData())
                {
                    throw new Exception("Unable to determine workstation name in Torrador");
                }

                if (!setupResponse.WorkstationLocationName.Equals(currentMachineName, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception($"Token is issued to workstation '{setupResponse.WorkstationLocationName}' in Torrador but your workstation is '{currentMachineName}'");
                }

                // The refresh timestamp starts at registration time. RefreshTokenIfNeededAsync
                // therefore makes its first refresh once the record is older than
                // GetRefreshTokenMins, 60 minutes.
                _torradorDeviceConfigurationService.SaveRegisterationInfo(
                    setupResponse.LocationGuid,
                    setupResponse.LocationName,
                    setupResponse.AccessJwt,
                    setupResponse.RefreshToken,
                    setupResponse.WorkstationLocationGuid,
                    setupResponse.WorkstationLocationName,
                    setupResponse.DeviceName,
                    DateTime.Now);
            }
            catch (ApiException<ApiErrorResponse> ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Device registration failure. Error: {ex.GetErrorMessage()} ");
                throw;
            }
            catch (ApiException ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Device registration failure. Error: {ex.StatusCode} - {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Device registration failure {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Clears the local record by saving null for every field. No server call is made, so the
        /// server is not told.
        /// </summary>
        public void UnRegisterDevice()
        {
            _torradorDeviceConfigurationService.SaveRegisterationInfo(null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Refreshes only when the stored timestamp is older than the refresh age. With a stamp of
        /// 10:00 and 60 minutes: at 10:59 the cutoff is 9:59, the stamp is newer and nothing
        /// happens; at 11:01 the cutoff is 10:01 and a refresh runs. At exactly 11:00 the stamp
        /// equals the cutoff, so no refresh runs yet.
        /// </summary>
        public async Task RefreshTokenIfNeededAsync()
        {
            var current = _torradorDeviceConfigurationService.GetRegisterationInfo();

            // A null record needs no refresh. RefreshTokenDateTime must have a value whenever
            // IsRegistered is true, or .Value throws.
            if (current != null && current.IsRegistered)
            {
                double refreshMins = SharedConstants.GetRefreshTokenMins();

                //not yet required to refresh
                if (current.RefreshTokenDateTime.Value >= DateTime.Now.AddMinutes(refreshMins * -1))
                    return;

                // If the refresh throws, the event below is skipped and the exception reaches the
                // caller.
                await RefreshTokenAsync();
                // Listeners are notified only after the new tokens are saved.
                await OnTokenRefresh.InvokeAsync(this, DateTime.Now);
            }
        }

        /// <summary>
        /// A null record reads as not registered, because the null-conditional yields null, which
        /// is not equal to true.
        /// </summary>
        public bool IsRegistered()
        {
            return _torradorDeviceConfigurationService.GetRegisterationInfo()?.IsRegistered == true;
        }

        /// <summary>
        /// Sends an access-control entry for the stored workstation. Only HTTP 500 API errors are
        /// logged. Other status codes, non-API errors and the not-registered exception pass to the
        /// caller unlogged.
        /// </summary>
        public async Task<AccessControlEntrySummaryResponse> ProcessSwipeAsync(AccessControlEntryRequest request)
        {
            try
            {
                var current = _torradorDeviceConfigurationService.GetRegisterationInfo();

                if(current == null || !current.IsRegistered)
                    throw new Exception("Device not registered");

                // Overwrites any workstation the caller set on the request object. A registered
                // record is expected to carry WorkstationLocationGuid, since .Value throws
                // InvalidOperationException on null.
                request.WorkstationLocationGuid = current.WorkstationLocationGuid.Value;

                return await _apiClient.AccessEntryAsync(request);
            }
            catch (ApiException<ApiErrorResponse> ex) when (ex.StatusCode == 500)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Error processing swipe. Error: {ex.GetErrorMessage()} ");
                throw;
            }
            catch (ApiException ex) when (ex.StatusCode == 500)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Error processing swipe. Error: {ex.StatusCode} - {ex.Message}");
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the request from its arguments and returns the task from ProcessSwipeAsync
        /// directly. The registration check and the logging therefore match a direct swipe.
        /// </summary>
        public Task<AccessControlEntrySummaryResponse> AccessControlEntrySummaryAsync(string barcode, int? gateNumber, bool isMemberNo)
        {
            return ProcessSwipeAsync(new AccessControlEntryRequest() { Barcode = barcode, GateNumber = gateNumber, IsMemberNo = isMemberNo });
        }

        /// <summary>
        /// Until InitializeSettingsAsync succeeds, these read 0, null, false and null.
        /// </summary>
        public int WebSocketPort { get; private set; }
        public string WebSocketAllowedOrigin { get; private set; }
        public bool BrowserConnectionEnabled { get; private set; }
        public int? MaxMessageSizeLimit { get; private set; }

        /// <summary>
        /// Loads the workstation's device-manager settings into the properties above. The
        /// registration check sits outside the try, so its failure is logged once here and not
        /// again by the catch blocks.
        /// </summary>
        public async Task InitializeSettingsAsync()
        {
            var current = _torradorDeviceConfigurationService.GetRegisterationInfo();

            if (current == null || !current.IsRegistered)
            {
                SharedUtilities.AddToLogFile(_logFile, "Device not registered. Cannot load settings.");
                throw new Exception("Device not registered. Cannot load settings.");
            }

            try
            {
                // The properties are assigned only after this call returns, so a failed request
                // leaves previously loaded values unchanged.
                var configuration = await _apiClient.GetDeviceManagerConfigurationAsync(current.WorkstationLocationGuid);

                // The default is set first and replaced only by a value that int.TryParse accepts.
                // For example, "5000" gives 5000, while null, empty or "abc" leave 40789.
                WebSocketPort = DefaultWebSocketPort;

                if (int.TryParse(configuration.WebSocketPort, out int convertedWebSocketPort))
                {
                    WebSocketPort = convertedWebSocketPort;
                }

                WebSocketAllowedOrigin = configuration.WebSocketAllowedOrigin;

                BrowserConnectionEnabled = configuration.BrowserConnectionEnabled;

                MaxMessageSizeLimit = configuration.MaxMessageSizeLimit;
            }
            catch (ApiException<ApiErrorResponse> ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"InitializeSettings failure. Error: {ex.GetErrorMessage()} ");
                throw;
            }
            catch (ApiException ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"InitializeSettings failure. Error: {ex.StatusCode} - {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                SharedUtilities.AddToLogFile(_logFile, $"InitializeSettings failure {ex.Message}");
                throw;
            }
        }

		/// <summary>
		/// Passes straight through with the caller's workstation id. There is no registration check
		/// and no logging, so errors reach the caller as thrown.
		/// </summary>
		public async Task<IEnumerable<GateModel>> GetGatesAsync(Guid WorkstationLocationGuid)
		{
            return await _apiClient.GetGatesAsync(WorkstationLocationGuid);
		}

		/// <summary>
		/// Same flow as ProcessSwipeAsync: the stored workstation replaces the one on the request,
		/// and only HTTP 500 API errors are logged.
		/// </summary>
		public async Task<BarcodeProcessTypeResponseModel> GetBarcodeProcessTypeAsync(BarcodeProcessTypeRequestModel request)
        {
            try
            {
                var current = _torradorDeviceConfigurationService.GetRegisterationInfo();

                if (current == null || !current.IsRegistered)
                    throw new Exception("Device not registered");

                request.WorkstationLocationGuid = current.WorkstationLocationGuid.Value;

                return await _apiClient.GetBarcodeProcessTypeAsync(request);
            }
            catch (ApiException<ApiErrorResponse> ex) when (ex.StatusCode == 500)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Error GetBarcodeProcessTypeAsync. Error: {ex.GetErrorMessage()} ");
                throw;
            }
            catch (ApiException ex) when (ex.StatusCode == 500)
            {
                SharedUtilities.AddToLogFile(_logFile, $"Error GetBarcodeProcessTypeAsync. Error: {ex.StatusCode} - {ex.Message}");
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

		/// <summary>
		/// Convenience overload; the overload above fills in the workstation id.
		/// </summary>
		public Task<BarcodeProcessTypeResponseModel> GetBarcodeProcessTypeAsync(string barcode, int? gateNumber)
		{
			return GetBarcodeProcessTypeAsync(new BarcodeProcessTypeRequestModel() { Barcode = barcode, GateNumber = gateNumber });
		}

		/// <summary>
		/// A pass-through like GetGatesAsync, with the workstation id supplied by the caller and no
		/// logging.
		/// </summary>
		public async Task<PaymentDeviceConfigurationModel> GetPaymentDeviceConfigurationAsync(Guid WorkstationLocationGuid)
		{
            return await _apiClient.GetPaymentDeviceConfigurationAsync(WorkstationLocationGuid);
		}

		/// <summary>
		/// Forwards the payment unchanged and returns the int from the API. Errors propagate
		/// unlogged.
		/// </summary>
		public async Task<int> SaveCardPaymentAsync(CardPaymentModel cardPayment)
		{
            return await _apiClient.SaveCardPaymentAsync(cardPayment);
		}
	}
}
