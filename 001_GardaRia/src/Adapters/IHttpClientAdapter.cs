/*
 * Returns a platform HttpMessageHandler for the given timeout.
 */
using System;
using System.Net.Http;

namespace GardaRia.Adapters
{
    public interface IHttpClientAdapter
    {
        HttpMessageHandler GetPlatformHandler(TimeSpan timeout);
    }
}
