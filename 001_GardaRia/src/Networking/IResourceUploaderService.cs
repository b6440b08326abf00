/*
 * Uploads a stream with a MIME type, returning a string or an ApiExplainedError, and raises an
 * Uploading event.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Models.API;

namespace GardaRia.Networking
{
    public interface IResourceUploaderService
    {
        event System.EventHandler<ResourceUploadingOperationArgs> Uploading;
        Task<ApiClientResponse<string, ApiExplainedError>> UploadAsync(Stream resource, string mimeType, CancellationToken cancellationToken = default);
    }
}
