/*
 * Sends every API call through one pipeline. The public methods pick a path, an HTTP method and a
 * body. SendAuthAsync or SendNoAuthAsync then has the request factory build the
 * HttpRequestMessage, and SendAsync sends it on the shared HttpClient under that request's own
 * timeout. SendAsync reads and deserializes the body before it looks at the status, maps a failure
 * status through ToApiError and raises ErrorReceived through Fail. Calls that return the manual
 * posts list pass their result through RaiseDataReceived. GetWebResourceAsync is the one call
 * outside this pipeline: it streams a byte range from any host.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Models;
using GardaRia.Models.API;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using MetroLog;
using Newtonsoft.Json;

namespace GardaRia.Networking
{
    /// <summary>
    /// Calls the GardaRia API at {Scheme}://{ApiDomain}/ with the stored auth token. A failed call
    /// still returns the body it got, so the server's Errors and Inputs reach the error messages;
    /// network failures come back as ApiError.Unknown and cancellation by the caller is thrown.
    /// </summary>
    public class ApiClient : IApiClient
    {
        /// <summary>
        /// Paths are relative to the API root, and the request factory turns them into absolute
        /// URIs on the configured API host.
        /// </summary>
        public const string WarmUpPath = "api";
        public const string PostsPath = "api/posts";
        /// <summary>
        /// The two format strings take the post id first and the network id second. string.Format
        /// writes both Guids in their default hyphenated form, giving
        /// api/posts/{postId}/networks/{networkId}/posted.
        /// </summary>
        public const string PostPostedPathFormat = "api/posts/{0}/networks/{1}/posted";
        public const string PostCancelledPathFormat = "api/posts/{0}/networks/{1}/cancelled";
        public const string PushKeyPath = "api/push";
        public const string PushKeyDeletePath = "api/push/delete";
        public const string SignUpPath = "api/signup";
        public const string FacebookSignUpPath = "api/signup/facebook";
        public const string AppleSignUpPath = "api/signup/apple";
        public const string LoginPath = "api/login";
        public const string FacebookLoginPath = "api/login/facebook";
        public const string AppleLoginPath = "api/login/apple";
        public const string ReceiptPath = "api/receipts";
        public const string UploadPath = "api/uploads";

        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ApiClient>();
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IApiRequestFactory _requestFactory;
        private readonly IConfigurationProvider _configProvider;
        private readonly IAuthTokenProvider _authTokenProvider;
        /// <summary>
        /// Supplies the device push key; both push calls stop before sending anything when it
        /// returns null or empty.
        /// </summary>
        private readonly IPushNotificationAdapter _pushNotificationAdapter;

        /// <summary>
        /// Raised only for successful manual posts responses, carrying the response data,
        /// synchronously before the API call returns.
        /// </summary>
        public event EventHandler<ManualPostsResponseModel> DataReceived;
        /// <summary>
        /// Raised for every HTTP failure status and every caught send failure from SendAsync. It is
        /// not raised by the checks that return before sending (no stored token, no push key).
        /// </summary>
        public event EventHandler<ApiError> ErrorReceived;

        public ApiClient(
            IHttpClientFactory httpClientFactory,
            IApiRequestFactory requestFactory,
            IConfigurationProvider configProvider,
            IAuthTokenProvider authTokenProvider,
            IPushNotificationAdapter pushNotificationAdapter)
        {
            _httpClientFactory = httpClientFactory;
            _requestFactory = requestFactory;
            _configProvider = configProvider;
            _authTokenProvider = authTokenProvider;
            _pushNotificationAdapter = pushNotificationAdapter;
        }

        /// <summary>
        /// GET of the manual posts list with the stored token; a success also goes to DataReceived
        /// listeners.
        /// </summary>
        public async Task<ApiClientResponse<ManualPostsResponseModel>> GetManualPostsAsync(CancellationToken cancellationToken = default)
            => RaiseDataReceived(await SendAuthAsync<ManualPostsResponseModel, object>(HttpMethod.Get, PostsPath, null, cancellationToken));

        public async Task<ApiClientResponse<Unit>> RegisterPushAsync(CancellationToken cancellationToken = default)
        {
            // The key is checked before SendAuthAsync checks the token, so with neither key nor
            // token the result is InvalidPushKey, not UserNotLoggedIn.
            var pushKey = await _pushNotificationAdapter.GetPushKeyAsync();
            if (string.IsNullOrEmpty(pushKey))
            {
                return new ApiClientResponse<Unit>(ApiError.InvalidPushKey);
            }

            // The body combines the key with device type, app version and OS version; the call is
            // authenticated and uses the short timeout.
            return await SendAuthAsync<Unit, PushKeySetRequestModel>(HttpMethod.Post, PushKeyPath, _requestFactory.CreatePushKeyRequestModel(pushKey), cancellationToken);
        }

        /// <summary>
        /// Uses the token passed in rather than the stored one and goes straight to SendAsync. An
        /// empty token therefore builds a request without an Authorization header instead of
        /// returning UserNotLoggedIn.
        /// </summary>
        public async Task<ApiClientResponse<Unit>> UnregisterPushAsync(string authToken, CancellationToken cancellationToken = default)
        {
            var pushKey = await _pushNotificationAdapter.GetPushKeyAsync();
            if (string.IsNullOrEmpty(pushKey))
            {
                return new ApiClientResponse<Unit>(ApiError.InvalidPushKey);
            }

            // The delete body carries only the key and device type; the call uses the short
            // timeout.
            var request = _requestFactory.CreateApiRequest(HttpMethod.Post, PushKeyDeletePath, authToken, _requestFactory.CreatePushKeyDeleteRequestModel(pushKey), _configProvider.HttpShorterTimeout);
            return await SendAsync<Unit>(request, cancellationToken);
        }

        /// <summary>
        /// Marks one network of a post as posted. The answer is read as a ManualPostsResponseModel
        /// and raised through DataReceived on success.
        /// </summary>
        public async Task<ApiClientResponse<ManualPostsResponseModel>> MarkAsPostedAsync(Guid postId, Guid networkId, CancellationToken cancellationToken = default)
            => RaiseDataReceived(await SendAuthAsync<ManualPostsResponseModel, object>(HttpMethod.Post, string.Format(PostPostedPathFormat, postId, networkId), null, cancellationToken));

        /// <summary>
        /// Cancelled counterpart of MarkAsPostedAsync, with the same response handling.
        /// </summary>
        public async Task<ApiClientResponse<ManualPostsResponseModel>> MarkAsCancelledAsync(Guid postId, Guid networkId, CancellationToken cancellationToken = default)
            => RaiseDataReceived(await SendAuthAsync<ManualPostsResponseModel, object>(HttpMethod.Post, string.Format(PostCancelledPathFormat, postId, networkId), null, cancellationToken));

        /// <summary>
        /// The sign-up and login calls below never carry a token, even when one is stored, and all
        /// use the short timeout.
        /// </summary>
        public Task<ApiClientResponse<SignUpDataResponseModel>> GetSignUpDataAsync(CancellationToken cancellationToken = default)
            => SendNoAuthAsync<SignUpDataResponseModel, object>(HttpMethod.Get, SignUpPath, null, cancellationToken);

        public Task<ApiClientResponse<SignUpResponseModel>> CreateAccountAsync(SignUpRequestModel requestModel, CancellationToken cancellationToken = default)
            => SendNoAuthAsync<SignUpResponseModel, SignUpRequestModel>(HttpMethod.Post, SignUpPath, requestModel, cancellationToken);

        public Task<ApiClientResponse<LoginResponseModel>> LogInAsync(LoginRequestModel requestModel, CancellationToken cancellationToken = default)
            => SendNoAuthAsync<LoginResponseModel, LoginRequestModel>(HttpMethod.Post, LoginPath, requestModel, cancellationToken);

        public Task<ApiClientResponse<FacebookLoginResponseModel>> FacebookLogInAsync(FacebookLoginRequestModel requestModel, CancellationToken cancellationToken = default)
            => SendNoAuthAsync<FacebookLoginResponseModel, FacebookLoginRequestModel>(HttpMethod.Post, FacebookLoginPath, requestModel, cancellationToken);

        public Task<ApiClientResponse<AppleLoginResponseModel>> AppleLogInAsync(AppleLoginRequestModel requestModel, CancellationToken cancellationToken = default)
            => SendNoAuthAsync<AppleLoginResponseModel, AppleLoginRequestModel>(HttpMethod.Post, AppleLoginPath, requestModel, cancellationToken);

        public Task<ApiClientResponse<FacebookSignUpResponseModel>> FacebookSignUpAsync(FacebookSignUpRequestModel requestModel, CancellationToken cancellationToken = default)
            => SendNoAuthAsync<FacebookSignUpResponseModel, FacebookSignUpRequestModel>(HttpMethod.Post, FacebookSignUpPath, requestModel, cancellationToken);

        public Task<ApiClientResponse<AppleSignUpResponseModel>> AppleSignUpAsync(AppleSignUpRequestModel requestModel, CancellationToken cancellationToken = default)
            => SendNoAuthAsync<AppleSignUpResponseModel, AppleSignUpRequestModel>(HttpMethod.Post, AppleSignUpPath, requestModel, cancellationToken);

        /// <summary>
        /// The server checks the receipt with the store, so this call gets the longer timeout.
        /// </summary>
        public Task<ApiClientResponse<ValidateReceiptResponseModel>> SendReceiptAsync(ValidateReceiptRequestModel receiptModel, CancellationToken cancellationToken = default)
            => SendAuthAsync<ValidateReceiptResponseModel, ValidateReceiptRequestModel>(HttpMethod.Post, ReceiptPath, receiptModel, cancellationToken, _configProvider.HttpLongerTimeout);

        /// <summary>
        /// Authenticated, short timeout; the response is returned as read, without DataReceived.
        /// </summary>
        public Task<ApiClientResponse<UploadInitializationResponseModel>> InitializeUploadAsync(UploadInitializationRequestModel requestModel, CancellationToken cancellationToken = default)
            => SendAuthAsync<UploadInitializationResponseModel, UploadInitializationRequestModel>(HttpMethod.Post, UploadPath, requestModel, cancellationToken);

        /// <summary>
        /// Object URLs may live on another host, so neither the auth token is sent nor
        /// ErrorReceived raised; the caller disposes the response, whose body is not read yet.
        /// </summary>
        public async Task<ApiClientResponse<HttpResponseMessage>> GetWebResourceAsync(string objectUrl, long? bytesFrom = null, long? bytesTo = null, CancellationToken cancellationToken = default)
        {
            // new Uri sits outside the try, so a null or relative URL throws straight to the
            // caller instead of becoming ApiError.Unknown. A null token means no Authorization
            // header.
            var request = _requestFactory.CreateWebRequest<object>(HttpMethod.Get, new Uri(objectUrl), null);
            // Either bound may be open. From 0 to 262143 sends bytes=0-262143, while from 0 alone
            // sends bytes=0-, which asks for everything to the end.
            if (bytesFrom.HasValue || bytesTo.HasValue)
            {
                request.Headers.Range = new RangeHeaderValue(bytesFrom, bytesTo);
            }

            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is still unread
                // when the response is handed over. Only the caller's token can cancel this call;
                // no per-request timeout is linked.
                var response = await _httpClientFactory.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    return new ApiClientResponse<HttpResponseMessage>(response);
                }

                _logger.Warn("GET {0} answered {1}", objectUrl, (int)response.StatusCode);
                // A failed response is disposed here, because the caller receives only the error.
                response.Dispose();
                return new ApiClientResponse<HttpResponseMessage>(ToApiError(response.StatusCode));
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                // The catch filter lets exceptions through when the caller cancelled, so
                // cancellation propagates. Any other failure is logged and becomes Unknown.
                _logger.Error($"GET {objectUrl} failed", e);
                return new ApiClientResponse<HttpResponseMessage>(ApiError.Unknown);
            }
        }

        /// <summary>
        /// HEAD to the API root path with no token. The caller only sees completion, but a failure
        /// status still raises ErrorReceived.
        /// </summary>
        public Task SendHeadRequestAsync(CancellationToken cancellationToken = default)
            => SendNoAuthAsync<Unit, object>(HttpMethod.Head, WarmUpPath, null, cancellationToken);

        /// <summary>
        /// 400, 401, 403 and 417 have their own values. Any other code of 500 or more is
        /// ServerFailure and everything else is Unknown, so 404 gives Unknown and 503 gives
        /// ServerFailure.
        /// </summary>
        internal static ApiError ToApiError(HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.BadRequest:
                    return ApiError.BadRequest;
                case HttpStatusCode.Unauthorized:
                    return ApiError.UserUnauthorized;
                case HttpStatusCode.Forbidden:
                    return ApiError.Forbidden;
                case HttpStatusCode.ExpectationFailed:
                    return ApiError.ExpectationFailed;
                default:
                    return (int)statusCode >= 500 ? ApiError.ServerFailure : ApiError.Unknown;
            }
        }

        /// <summary>
        /// Returns the response unchanged. Handlers run synchronously before the caller gets it
        /// back, so an exception thrown by a handler surfaces from the API call itself.
        /// </summary>
        private ApiClientResponse<ManualPostsResponseModel> RaiseDataReceived(ApiClientResponse<ManualPostsResponseModel> response)
        {
            if (response.IsOk)
            {
                DataReceived?.Invoke(this, response.Data);
            }

            return response;
        }

        /// <summary>
        /// Without a stored token nothing is sent and UserNotLoggedIn comes back.
        /// </summary>
        private async Task<ApiClientResponse<TData>> SendAuthAsync<TData, TBody>(HttpMethod method, string path, TBody body, CancellationToken cancellationToken, TimeSpan? timeout = null)
            where TBody : class, new()
        {
            // The token is looked up on every call, so a logout or a new login affects the very
            // next request.
            var authToken = await _authTokenProvider.FindAuthTokenAsync();
            if (string.IsNullOrEmpty(authToken))
            {
                return new ApiClientResponse<TData>(ApiError.UserNotLoggedIn);
            }

            // A null timeout means the short one; in this class only SendReceiptAsync passes the
            // longer timeout.
            return await SendAsync<TData>(_requestFactory.CreateApiRequest(method, path, authToken, body, timeout ?? _configProvider.HttpShorterTimeout), cancellationToken);
        }

        /// <summary>
        /// Builds an anonymous request, so no Authorization header is ever set.
        /// </summary>
        private Task<ApiClientResponse<TData>> SendNoAuthAsync<TData, TBody>(HttpMethod method, string path, TBody body, CancellationToken cancellationToken)
            where TBody : class, new()
            => SendAsync<TData>(_requestFactory.CreateNoAuthApiRequest(method, path, body, _configProvider.HttpShorterTimeout), cancellationToken);

        /// <summary>
        /// Returns success data or, on failure, the body it did read together with the mapped
        /// error; network failures come back as Unknown with default data.
        /// </summary>
        private async Task<ApiClientResponse<T>> SendAsync<T>(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                // Disposing the request also disposes its JSON content once the call is finished.
                using (request)
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // The factory stores the timeout in the request properties. The linked source
                    // cancels when either the caller cancels or that span elapses. Without a
                    // stored timeout, only the caller's token can stop the send.
                    if (request.Properties.TryGetValue(ApiRequestFactory.TimeoutProperty, out var value) && value is TimeSpan requestTimeout)
                    {
                        timeout.CancelAfter(requestTimeout);
                    }

                    using (var response = await _httpClientFactory.HttpClient.SendAsync(request, timeout.Token))
                    {
                        // Deserializing before the status check lets a failure response carry the
                        // server's error model. A null Content yields default data.
                        var data = Deserialize<T>(response.Content == null ? null : await response.Content.ReadAsStringAsync());
                        if (response.IsSuccessStatusCode)
                        {
                            return new ApiClientResponse<T>(data);
                        }

                        _logger.Warn("{0} {1} answered {2}", request.Method, request.RequestUri.AbsolutePath, (int)response.StatusCode);
                        // Fail raises ErrorReceived before returning the data together with the
                        // mapped error.
                        return Fail(data, ToApiError(response.StatusCode));
                    }
                }
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                // When only the timeout fired, the caller's token is not cancelled, so the filter
                // catches the exception and the call returns Unknown. When the caller cancelled,
                // the exception propagates. Network and IO errors also land here.
                _logger.Error($"{request.Method} {request.RequestUri.AbsolutePath} failed", e);
                return Fail(default(T), ApiError.Unknown);
            }
        }

        /// <summary>
        /// Raises ErrorReceived synchronously, then builds a response holding both the data and the
        /// error.
        /// </summary>
        private ApiClientResponse<T> Fail<T>(T data, ApiError error)
        {
            ErrorReceived?.Invoke(this, error);
            return new ApiClientResponse<T>(data, error);
        }

        /// <summary>
        /// Unit responses are never parsed, and blank bodies give default. Unreadable JSON is
        /// logged and also gives default, so a success status with a malformed body still takes the
        /// success path, with default data.
        /// </summary>
        private T Deserialize<T>(string body)
        {
            if (typeof(T) == typeof(Unit) || string.IsNullOrWhiteSpace(body))
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (JsonException e)
            {
                _logger.Warn($"Cannot read a {typeof(T).Name} from the response", e);
                return default(T);
            }
        }
    }
}
