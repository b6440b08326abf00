/*
 * Declares the asynchronous backend API surface: manual posts, push registration, sign-up and
 * login by password, Facebook or Apple, receipt validation, upload setup and raw web resource
 * fetches. Every method takes an optional cancellation token defaulting to none, and most wrap
 * their payload in ApiClientResponse. Two events publish received post data and API errors to
 * subscribers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Models;
using GardaRia.Models.API;

namespace GardaRia.Networking
{
    public interface IApiClient
    {
        event EventHandler<ManualPostsResponseModel> DataReceived;
        event EventHandler<ApiError> ErrorReceived;
        Task<ApiClientResponse<ManualPostsResponseModel>> GetManualPostsAsync(CancellationToken cancellationToken = default);

        Task<ApiClientResponse<Unit>> RegisterPushAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike RegisterPushAsync, the auth token is passed in explicitly here.
        /// </summary>
        Task<ApiClientResponse<Unit>> UnregisterPushAsync(string authToken, CancellationToken cancellationToken = default);

        /// <summary>
        /// Both marking calls identify a post by its id plus the network id and return a
        /// ManualPostsResponseModel, the same type GetManualPostsAsync returns.
        /// </summary>
        Task<ApiClientResponse<ManualPostsResponseModel>> MarkAsPostedAsync(Guid postId, Guid networkId, CancellationToken cancellationToken = default);
        Task<ApiClientResponse<ManualPostsResponseModel>> MarkAsCancelledAsync(Guid postId, Guid networkId, CancellationToken cancellationToken = default);
        Task<ApiClientResponse<SignUpDataResponseModel>> GetSignUpDataAsync(CancellationToken cancellationToken = default);
        Task<ApiClientResponse<SignUpResponseModel>> CreateAccountAsync(SignUpRequestModel requestModel, CancellationToken cancellationToken = default);
        Task<ApiClientResponse<LoginResponseModel>> LogInAsync(LoginRequestModel requestModel, CancellationToken cancellationToken = default);
        Task<ApiClientResponse<FacebookLoginResponseModel>> FacebookLogInAsync(FacebookLoginRequestModel requestModel, CancellationToken cancellationToken = default);
        Task<ApiClientResponse<AppleLoginResponseModel>> AppleLogInAsync(AppleLoginRequestModel requestModel, CancellationToken cancellationToken = default);
        Task<ApiClientResponse<FacebookSignUpResponseModel>> FacebookSignUpAsync(FacebookSignUpRequestModel requestModel, CancellationToken cancellationToken = default);
        Task<ApiClientResponse<AppleSignUpResponseModel>> AppleSignUpAsync(AppleSignUpRequestModel requestModel, CancellationToken cancellationToken = default);
        
        Task<ApiClientResponse<ValidateReceiptResponseModel>> SendReceiptAsync(ValidateReceiptRequestModel receiptModel, CancellationToken cancellationToken = default);
        Task<ApiClientResponse<UploadInitializationResponseModel>> InitializeUploadAsync(UploadInitializationRequestModel requestModel, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the raw HttpResponseMessage rather than a parsed model; the optional bytesFrom
        /// and bytesTo give a byte range and default to null.
        /// </summary>
        Task<ApiClientResponse<System.Net.Http.HttpResponseMessage>> GetWebResourceAsync(string objectUrl, long? bytesFrom = null, long? bytesTo = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a plain Task with no response wrapper, so callers get no result value.
        /// </summary>
        Task SendHeadRequestAsync(CancellationToken cancellationToken = default);
    }
}
