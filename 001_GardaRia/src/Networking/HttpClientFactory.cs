using System.Net.Http;
using GardaRia.Adapters;
using GardaRia.Services.Configurations;

namespace GardaRia.Networking
{
    /// <summary>
    /// One client over the platform handler; the longer timeout bounds every request, and a
    /// request's own shorter timeout is applied by its sender.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        public HttpClientFactory(IHttpClientAdapter httpClientAdapter, IConfigurationProvider configProvider)
        {
            HttpClient = new HttpClient(httpClientAdapter.GetPlatformHandler(configProvider.HttpLongerTimeout))
            {
                Timeout = configProvider.HttpLongerTimeout
            };
        }

        public HttpClient HttpClient { get; }
    }
}
