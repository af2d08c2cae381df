/*
 * Creates HttpClients for a URL, one for regular API calls and one for registration.
 */
using Torrador.Apis.Devices.Client;

namespace Torrador.DeviceManager.Shared.TorradorDevice
{
    public interface IHttpClientFactory
    {
        HttpClient CreateHttpClient(string url);
        HttpClient CreateHttpRegisterationClient(string apiUrl);
    }
}
