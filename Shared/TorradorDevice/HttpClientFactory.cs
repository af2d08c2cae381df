using System.Net.Http.Headers;

namespace Torrador.DeviceManager.Shared.TorradorDevice
{
    /// <summary>
    /// The main client reads the access token from the registration store on every request, so a
    /// refreshed token is used without building a new client.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private readonly ITorradorDeviceConfigurationService _torradorDeviceConfigurationService;

        public HttpClientFactory(ITorradorDeviceConfigurationService torradorDeviceConfigurationService)
        {
            _torradorDeviceConfigurationService = torradorDeviceConfigurationService;
        }

        public HttpClient CreateHttpClient(string url)
        {
            return new HttpClient(new AccessTokenHandler(_torradorDeviceConfigurationService)) { BaseAddress = GetBaseAddress(url) };
        }

        public HttpClient CreateHttpRegisterationClient(string apiUrl)
        {
            return new HttpClient() { BaseAddress = GetBaseAddress(apiUrl) };
        }

        /// <summary>
        /// Relative routes resolve under the whole URL only when it ends with "/".
        /// </summary>
        private static Uri GetBaseAddress(string url)
        {
            return new Uri(url.EndsWith("/") ? url : url + "/");
        }

        private class AccessTokenHandler : DelegatingHandler
        {
            private readonly ITorradorDeviceConfigurationService _store;

            public AccessTokenHandler(ITorradorDeviceConfigurationService store) : base(new HttpClientHandler())
            {
                _store = store;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var accessJwt = _store.GetRegisterationInfo()?.AccessJwt;

                if (!string.IsNullOrEmpty(accessJwt))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessJwt);
                }

                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
