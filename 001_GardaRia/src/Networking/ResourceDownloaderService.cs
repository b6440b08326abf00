/*
 * Downloads into a .part file named after the resource id. It asks the API client's
 * GetWebResourceAsync for 256 KiB ranges until the file reaches the size the server reports,
 * raising Downloading after each buffer it writes. On success the partial file is moved to its
 * final name, whose extension comes from the URL or from the last response's MIME type. On an API
 * error or an exception the partial file is deleted. GetFileName and GetAttachmentType derive the
 * final name and sharing type for both the cached and the fresh path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Models.Sharing;
using GardaRia.Storage;
using MetroLog;

namespace GardaRia.Networking
{
    /// <summary>
    /// Downloads a resource in byte ranges into the manual post images folder, named after the
    /// resource id, and keeps it there: a resource already downloaded is not fetched again.
    /// </summary>
    public class ResourceDownloaderService : IResourceDownloaderService
    {
        /// <summary>
        /// 262144 bytes per range request.
        /// </summary>
        private const long ChunkSize = 256 * 1024;
        /// <summary>
        /// Marks an unfinished download; files with this ending are never taken as cached.
        /// </summary>
        private const string PartialExtension = ".part";

        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ResourceDownloaderService>();
        private readonly IApiClient _apiClient;
        private readonly ILocalFileStorageService _fileStorage;
        private readonly IUniformTypeAdapter _uniformTypeAdapter;

        public event EventHandler<ResourceDownloadingOperationArgs> Downloading;

        public ResourceDownloaderService(IApiClient apiClient, ILocalFileStorageService fileStorage, IUniformTypeAdapter uniformTypeAdapter)
        {
            _apiClient = apiClient;
            _fileStorage = fileStorage;
            _uniformTypeAdapter = uniformTypeAdapter;
        }

        public async Task<ApiClientResponse<LocalImagePath, ApiExplainedError>> DownloadResourceAsync(Guid resourceId, string resourceUrl, CancellationToken cancellationToken = default)
        {
            // Any stored name that starts with the id's 32-digit N form and does not end in .part
            // counts as cached, whatever its extension.
            var fileName = (await _fileStorage.GetManualPostImageFileNames())
                .FirstOrDefault(name => name.StartsWith(resourceId.ToString("N")) && !name.EndsWith(PartialExtension));
            if (fileName != null)
            {
                // No MIME type is known here, so the type comes from the file extension alone.
                return new ApiClientResponse<LocalImagePath, ApiExplainedError>(
                    new LocalImagePath(await _fileStorage.GetManualPostImagePath(fileName), GetAttachmentType(null, fileName)));
            }

            // The partial file has no extension and is recreated empty by FileMode.Create, so a
            // leftover .part from an earlier attempt is discarded rather than resumed.
            var partialPath = await _fileStorage.GetManualPostImagePath(resourceId.ToString("N") + PartialExtension);
            string mimeType = null;
            ApiError? error = null;
            try
            {
                using (var file = await _fileStorage.OpenFileAsync(partialPath, FileMode.Create, FileAccess.Write))
                {
                    bool isPartial;
                    long total;
                    do
                    {
                        // Each range starts where the file ends: 0-262143, then 262144-524287, and
                        // so on. A 600000-byte resource takes three requests, the last answering
                        // 75712 bytes. The loop stops once the file length reaches the total, or
                        // after any 200.
                        var response = await _apiClient.GetWebResourceAsync(resourceUrl, file.Length, file.Length + ChunkSize - 1, cancellationToken);
                        if (!response.IsOk)
                        {
                            // Breaking out leaves the partial data in place; it is deleted once
                            // the using block has closed the file.
                            error = response.Error ?? ApiError.Unknown;
                            break;
                        }

                        using (var httpResponse = response.Data)
                        {
                            var headers = httpResponse.Content.Headers;
                            mimeType = headers.ContentType?.MediaType;
                            // A server that ignores ranges answers 200 with the whole resource.
                            isPartial = httpResponse.StatusCode == HttpStatusCode.PartialContent;
                            // A 206 with Content-Range bytes 0-262143/600000 gives a total of
                            // 600000, while a 200 uses Content-Length. An unknown length gives 0,
                            // which ends the loop after the current response.
                            total = (isPartial ? headers.ContentRange?.Length : headers.ContentLength) ?? 0;
                            if (!isPartial)
                            {
                                // A 200 carries the whole resource from byte 0, so any earlier
                                // chunks are dropped before it is written.
                                file.SetLength(0);
                            }

                            await CopyAsync(resourceId, await httpResponse.Content.ReadAsStreamAsync(), file, total, cancellationToken);
                        }
                    }
                    while (isPartial && file.Length < total);
                }
            }
            catch
            {
                // Any exception, cancellation included, removes the partial file before it
                // propagates.
                await _fileStorage.Delete(partialPath);
                throw;
            }

            if (error.HasValue)
            {
                _logger.Warn("Cannot download {0}: {1}", resourceUrl, error);
                await _fileStorage.Delete(partialPath);
                return new ApiClientResponse<LocalImagePath, ApiExplainedError>(new ApiExplainedError(error.Value, "Cannot download the image. Please try again."));
            }

            // The final name uses the MIME type from the last response, which matters only when
            // the URL has no extension.
            var localPath = await GetResourceLocalFilePathAsync(resourceId, resourceUrl, mimeType);
            // An existing file at the target is removed first, because File.Move does not
            // overwrite; the stream is already closed when the move runs.
            await _fileStorage.Delete(localPath.Original);
            File.Move(partialPath, localPath.Original);
            return new ApiClientResponse<LocalImagePath, ApiExplainedError>(localPath);
        }

        public async Task<LocalImagePath> GetResourceLocalFilePathAsync(Guid id, string url, string mimeType)
        {
            var fileName = GetFileName(id, url, mimeType);
            return new LocalImagePath(await _fileStorage.GetManualPostImagePath(fileName), GetAttachmentType(mimeType, fileName));
        }

        /// <summary>
        /// The id in "N" form plus the URL's extension, or the MIME type's when the URL has none.
        /// </summary>
        public string GetFileName(Guid imageId, string imageUrl, string mimeType)
        {
            // For absolute URLs the query and fragment are excluded; anything else is used as the
            // raw string.
            var path = Uri.TryCreate(imageUrl, UriKind.Absolute, out var uri) ? uri.AbsolutePath : imageUrl;
            var extension = path.GetGardaRiaFileExtension();
            if (string.IsNullOrEmpty(extension) && !string.IsNullOrEmpty(mimeType))
            {
                // Example: with no URL extension and image/png, an adapter answer of png gives id
                // + ".png". An empty answer leaves the name without an extension.
                var mimeExtension = _uniformTypeAdapter.GetExtension(mimeType);
                extension = string.IsNullOrEmpty(mimeExtension) ? string.Empty : "." + mimeExtension;
            }

            return imageId.ToString("N") + extension;
        }

        private SharingAttachmentType GetAttachmentType(string mimeType, string fileName)
        {
            // The MIME type is tried first. When it maps to Unknown and the name has an extension,
            // the extension is mapped to a MIME type and tried again. Cached files arrive with a
            // null MIME type and depend on that second step.
            var type = mimeType.MimeTypeToSharingAttachmentType();
            return type != SharingAttachmentType.Unknown || !Path.HasExtension(fileName)
                ? type
                : _uniformTypeAdapter.GetMimeType(Path.GetExtension(fileName)).MimeTypeToSharingAttachmentType();
        }

        private async Task CopyAsync(Guid resourceId, Stream source, FileStream file, long total, CancellationToken cancellationToken)
        {
            // Uses an 81920-byte buffer. Downloading reports the file length, which counts all
            // chunks so far, against the total, which is 0 when the size is unknown.
            var buffer = new byte[81920];
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
            {
                await file.WriteAsync(buffer, 0, read, cancellationToken);
                Downloading?.Invoke(this, new ResourceDownloadingOperationArgs(resourceId, file.Length, total));
            }
        }
    }
}
