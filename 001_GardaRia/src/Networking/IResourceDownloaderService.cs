/*
 * Downloads a resource by id and URL to a LocalImagePath, with errors typed as ApiExplainedError
 * and a Downloading event, and derives local paths and file names from id, URL and MIME type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Models.API;
using GardaRia.Models.Sharing;

namespace GardaRia.Networking
{
    public interface IResourceDownloaderService
    {
        event EventHandler<ResourceDownloadingOperationArgs> Downloading;
        Task<ApiClientResponse<LocalImagePath, ApiExplainedError>> DownloadResourceAsync(Guid resourceId, string resourceUrl,
            CancellationToken cancellationToken = default);

        Task<LocalImagePath> GetResourceLocalFilePathAsync(Guid id, string url, string mimeType);
        string GetFileName(Guid imageId, string imageUrl, string mimeType);
    }
}
