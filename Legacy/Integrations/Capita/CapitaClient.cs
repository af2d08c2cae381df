/*
 * Wraps the generated CardPayments SOAP proxy: Initialize only stores the endpoint and timeout,
 * and each call builds a fresh proxy from them and disposes it once the response is back.
 */
namespace Torrador.DeviceManager.Legacy.Integrations.Capita
{
    public class CapitaClient
    {
        private string _url;
        private int _timeout;

        public void Initialize(string url, int timeout)
        {
            this._url = url;
            this._timeout = timeout;
        }

        public string StatusCheck(string request)
        {
            using (var service = GetServiceClient())
            {
                return service.StatusCheck(request);
            }
        }

        public string ExtendedPayment(string request)
        {
            using (var service = GetServiceClient())
            {
                return service.ExtendedPayment(request);
            }
        }

        /// <summary>
        /// Timeout is in milliseconds, so Initialize(url, 30000) gives each request thirty seconds;
        /// nothing is contacted until the first call, so a bad URL only shows up then.
        /// </summary>
        private CardPayments GetServiceClient()
        {
            return new CardPayments
            {
                Url = this._url,
                Timeout = this._timeout
            };
        }
    }
}
