/*
 * Exposes an HttpClient through a read-only property.
 */
using System.Net.Http;

namespace GardaRia.Networking
{
    public interface IHttpClientFactory
    {
        HttpClient HttpClient { get; }
    }
}
