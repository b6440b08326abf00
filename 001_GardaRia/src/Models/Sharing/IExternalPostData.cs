/*
 * Describes externally shared post data: text, URL and attachment metadata, with async access to
 * the attachment's bytes, stream, JPEG preview and size, and a permission request.
 */
using System.IO;
using System.Threading.Tasks;

namespace GardaRia.Models.Sharing
{
    public interface IExternalPostData
    {
        string Text { get; }
        string Url { get; }
        string AttachmentFileName { get; }
        string AttachmentMimeType { get; }

        Task<byte[]> GetAttachmentAsync();
        Task<Stream> GetAttachmentAsStreamAsync();
        Task<byte[]> GetAttachmentJpegPreviewAsync();
        Task<long> GetAttachmentSizeAsync();
        Task<bool> AskForPermissionsAsync();
    }
}
