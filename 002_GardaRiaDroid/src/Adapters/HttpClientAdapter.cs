/*
 * Builds the platform HTTP handler: a ModernHttpClient NativeMessageHandler with gzip and deflate
 * decompression, the caller's timeout, and caching turned off.
 */
using System;
using System.Net;
using System.Net.Http;
using GardaRia.Adapters;
using ModernHttpClient;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
	public class HttpClientAdapter : IHttpClientAdapter
	{
		public HttpMessageHandler GetPlatformHandler(TimeSpan timeout)
		{
			var handler = new NativeMessageHandler();
			handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			handler.Timeout = timeout;
			handler.DisableCaching = true;

			return handler;
		}
	}
}
