/*
 * Builds every outgoing HttpRequestMessage in two steps. First the public methods create an
 * ApiRequest with the token and the anonymous flag. Then Create adds method, URI, body, timeout,
 * Accept and the configured API version, app version and platform, and translates all of it into
 * headers, JSON content and a timeout property. API requests target the configured API host, while
 * web requests take an absolute URI as given. The factory also builds the push key bodies that the
 * API client sends.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using GardaRia.Adapters;
using GardaRia.Models.API;
using GardaRia.Services.Configurations;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;

namespace GardaRia.Networking
{
    /// <summary>
    /// Fills an ApiRequest with the per-request data and turns it into an HttpRequestMessage: the
    /// token goes in Authorization (Bearer), the versions and platform in X- headers, the body in
    /// JSON.
    /// </summary>
    public class ApiRequestFactory : IApiRequestFactory
    {
        /// <summary>
        /// These three headers go on every request, whether anonymous, authenticated, or a web
        /// request to another host.
        /// </summary>
        public const string ApiVersionHeader = "X-Api-Version";
        public const string AppVersionHeader = "X-App-Version";
        public const string PlatformHeader = "X-Platform";

        /// <summary>
        /// Request property holding the request's own timeout, applied by the sender.
        /// </summary>
        public const string TimeoutProperty = "GardaRia.Timeout";

        private readonly IConfigurationProvider _configProvider;
        private readonly IAppInfoAdapter _appInfoAdapter;
        private readonly IDeviceInfo _deviceInfo;

        public ApiRequestFactory(IConfigurationProvider configProvider, IAppInfoAdapter appInfoAdapter, IDeviceInfo deviceInfo)
        {
            _configProvider = configProvider;
            _appInfoAdapter = appInfoAdapter;
            _deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Authorization is set only when authToken is non-empty, so a null token still yields a
        /// request, just without that header.
        /// </summary>
        public HttpRequestMessage CreateApiRequest<T>(HttpMethod method, string path, string authToken, T requestBody = default, TimeSpan? timeout = default) where T : class, new()
        {
            return Create(new ApiRequest<T>(false) { AuthToken = authToken }, method, ApiUri(path), requestBody, timeout, "application/json");
        }

        /// <summary>
        /// Marked anonymous, so Create never adds Authorization to this request.
        /// </summary>
        public HttpRequestMessage CreateNoAuthApiRequest<T>(HttpMethod method, string path, T requestBody = default, TimeSpan? timeout = default) where T : class, new()
        {
            return Create(new ApiRequest<T>(true), method, ApiUri(path), requestBody, timeout, "application/json");
        }

        /// <summary>
        /// Accepts any media type and uses the given URI as is, not the API host.
        /// </summary>
        public HttpRequestMessage CreateWebRequest<T>(HttpMethod method, Uri uri, string authToken, T requestBody = default, TimeSpan? timeout = default) where T : class, new()
        {
            // Object stores answer a conditional request with 304 and no body, so web requests are
            // never conditional.
            return Create(new ApiRequest<T>(false) { AuthToken = authToken, IfModifiedSince = null }, method, uri, requestBody, timeout, "*/*");
        }

        /// <summary>
        /// OSVersion is null when the device reports no version; DeviceType is sent in its string
        /// form.
        /// </summary>
        public PushKeySetRequestModel CreatePushKeyRequestModel(string pushKey)
        {
            return new PushKeySetRequestModel
            {
                DeviceKey = pushKey,
                DeviceType = _configProvider.DeviceType.ToString(),
                Version = _appInfoAdapter.Version,
                OSVersion = _deviceInfo.Version?.ToString()
            };
        }

        /// <summary>
        /// Carries only the key and device type, without app or OS versions.
        /// </summary>
        public PushKeyDeleteRequestModel CreatePushKeyDeleteRequestModel(string pushKey)
        {
            return new PushKeyDeleteRequestModel
            {
                DeviceKey = pushKey,
                DeviceType = _configProvider.DeviceType.ToString()
            };
        }

        /// <summary>
        /// For the path api/posts this gives {Scheme}://{ApiDomain}/api/posts; the path is inserted
        /// as given, without escaping.
        /// </summary>
        private Uri ApiUri(string path) => new Uri($"{_configProvider.Scheme}://{_configProvider.ApiDomain}/{path}");

        /// <summary>
        /// Fills the ApiRequest first and then builds the message from it. AuthToken and
        /// IfModifiedSince are whatever the calling method set on the ApiRequest.
        /// </summary>
        private HttpRequestMessage Create<T>(ApiRequest<T> request, HttpMethod method, Uri uri, T body, TimeSpan? timeout, string accept) where T : class, new()
        {
            request.Method = method;
            request.Uri = uri;
            request.RequestBody = body;
            request.Timeout = timeout;
            request.Accept = accept;
            request.ApiVersion = _configProvider.ApiVersion;
            request.ApplicationVersion = _appInfoAdapter.Version;
            request.RuntimePlatform = _deviceInfo.Platform.ToString();

            var message = new HttpRequestMessage(request.Method, request.Uri);
            message.Headers.Accept.ParseAdd(request.Accept);
            message.Headers.IfModifiedSince = request.IfModifiedSince;
            // TryAddWithoutValidation skips the header format checks for these custom values.
            message.Headers.TryAddWithoutValidation(ApiVersionHeader, request.ApiVersion);
            message.Headers.TryAddWithoutValidation(AppVersionHeader, request.ApplicationVersion);
            message.Headers.TryAddWithoutValidation(PlatformHeader, request.RuntimePlatform);

            if (!request.IsAnonymous && !string.IsNullOrEmpty(request.AuthToken))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", request.AuthToken);
            }

            // With no body (GET, HEAD, a null model) there is no Content at all, not an empty JSON
            // string.
            if (request.RequestBody != null)
            {
                message.Content = new StringContent(JsonConvert.SerializeObject(request.RequestBody), Encoding.UTF8, "application/json");
            }

            // Only a timeout given by the caller is recorded. ApiClient.SendAsync reads it back
            // under TimeoutProperty and cancels after that span.
            if (request.Timeout.HasValue)
            {
                message.Properties[TimeoutProperty] = request.Timeout.Value;
            }

            return message;
        }
    }
}
