/*
 * Uploads a stream in two steps and returns where the file ended up. First it tells the API the
 * content type and byte count and receives an upload URL. Then it PUTs the bytes there through
 * ProgressContent, which raises Uploading after each chunk it writes. Every failure comes back as
 * an ApiExplainedError in the response, except failures after the caller cancelled, which are
 * rethrown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Models.API;
using MetroLog;

namespace GardaRia.Networking
{
    /// <summary>
    /// Asks the API for an upload URL, then PUTs the resource there; the result is the uploaded
    /// file's URL (the upload URL without its query).
    /// </summary>
    public class ResourceUploaderService : IResourceUploaderService
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ResourceUploaderService>();
        private readonly IApiClient _apiClient;
        private readonly IApiRequestFactory _requestFactory;
        /// <summary>
        /// Its shared HttpClient sends the PUT; the API client is used only for the initialization
        /// call.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IErrorMessageFactory _errorMessageFactory;

        /// <summary>
        /// Raised once per chunk written, with the bytes sent so far and the announced total, e.g.
        /// 81920 of 200000.
        /// </summary>
        public event EventHandler<ResourceUploadingOperationArgs> Uploading;

        public ResourceUploaderService(IApiClient apiClient, IApiRequestFactory requestFactory, IHttpClientFactory httpClientFactory, IErrorMessageFactory errorMessageFactory)
        {
            _apiClient = apiClient;
            _requestFactory = requestFactory;
            _httpClientFactory = httpClientFactory;
            _errorMessageFactory = errorMessageFactory;
        }

        public async Task<ApiClientResponse<string, ApiExplainedError>> UploadAsync(Stream resource, string mimeType, CancellationToken cancellationToken = default)
        {
            // The size is announced first, so a stream that cannot tell its length is read into
            // memory.
            if (!resource.CanSeek)
            {
                // The copy starts at the stream's current position, and the copy is rewound so
                // that Length minus Position below equals the copied byte count.
                var memory = new MemoryStream();
                await resource.CopyToAsync(memory);
                memory.Position = 0;
                resource = memory;
            }

            // Only the bytes from the current position onward are sent, and ProgressContent reads
            // from that same position, so the announced size matches what is written.
            var size = resource.Length - resource.Position;
            var initialization = await _apiClient.InitializeUploadAsync(
                new UploadInitializationRequestModel { ContentType = mimeType, Size = size }, cancellationToken);
            // Initialization counts as failed when the call failed, when the returned model
            // reports errors, or when it has no upload URL; the PUT is then never attempted.
            if (!initialization.IsOk || initialization.Data.HasErrors || string.IsNullOrEmpty(initialization.Data.UploadUrl))
            {
                // When the failed response carries no error code, Unknown is used, and the message
                // comes from the error message factory.
                return Fail(initialization.Error ?? ApiError.Unknown, _errorMessageFactory.GetErrorMessage(initialization));
            }

            var uploadUri = new Uri(initialization.Data.UploadUrl);
            // The request is built without a body; its content is set on the next line.
            var request = _requestFactory.CreateWebRequest<object>(HttpMethod.Put, uploadUri, null);
            request.Content = new ProgressContent(resource, size, sent => Uploading?.Invoke(this, new ResourceUploadingOperationArgs(sent, size)));
            // The PUT carries the same MIME type that was announced in the initialization request.
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(mimeType);

            try
            {
                // Disposing the request does not close the caller's stream, because
                // ProgressContent adds no disposal of its own; ShareAsync disposes the stream it
                // passes in.
                using (request)
                using (var response = await _httpClientFactory.HttpClient.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Warn("Upload answered {0}", (int)response.StatusCode);
                        return Fail(ApiClient.ToApiError(response.StatusCode), "The upload failed. Please try again.");
                    }
                }
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                _logger.Error("Upload failed", e);
                return Fail(ApiError.Unknown, "The upload failed. Please check your Internet connection and try again.");
            }

            return new ApiClientResponse<string, ApiExplainedError>(uploadUri.GetLeftPart(UriPartial.Path));
        }

        private static ApiClientResponse<string, ApiExplainedError> Fail(ApiError error, string description)
            => new ApiClientResponse<string, ApiExplainedError>(new ApiExplainedError(error, description));

        /// <summary>
        /// Sends the stream in chunks and reports the bytes sent so far after each one.
        /// </summary>
        private sealed class ProgressContent : HttpContent
        {
            private readonly Stream _source;
            private readonly long _size;
            private readonly Action<long> _progress;

            public ProgressContent(Stream source, long size, Action<long> progress)
            {
                _source = source;
                _size = size;
                _progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                // Works in 81920-byte chunks, so a 200000-byte stream reports 81920, 163840 and
                // then 200000.
                var buffer = new byte[81920];
                long sent = 0;
                int read;
                while ((read = await _source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read);
                    sent += read;
                    _progress(sent);
                }
            }

            /// <summary>
            /// Reports the announced size as the content length, so the request states its length
            /// up front.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = _size;
                return true;
            }
        }
    }
}
