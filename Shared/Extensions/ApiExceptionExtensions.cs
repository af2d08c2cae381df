/*
 * Turns a typed API exception into one log-ready string. It prefers the parsed error body's code
 * and message, then the raw response text when it is not blank, then the exception's own message.
 */
using Torrador.Apis.Devices.Client;

namespace Torrador.DeviceManager.Shared.Extensions
{
    public static class ApiExceptionExtensions
    {
        public static string GetErrorMessage(this ApiException<ApiErrorResponse> apiException)
        {
            if (apiException.Result is not null)
            {
                return $"Code: {apiException.Result.Code} Message: {apiException.Result.Message}";
            }

            if (!String.IsNullOrWhiteSpace(apiException.Response))
            {
                return apiException.Response;
            }

            return apiException.Message;
        }
    }
}
