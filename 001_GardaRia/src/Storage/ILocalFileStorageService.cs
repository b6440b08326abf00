/*
 * Manages local files: resolves manual post image and private storage paths, saves bytes or
 * streams, opens a FileStream defaulting to OpenOrCreate and ReadWrite, loads bytes, lists post
 * image names and deletes one or all.
 */
using System.IO;
using System.Threading.Tasks;

namespace GardaRia.Storage
{
    public interface ILocalFileStorageService
    {
        Task<string> GetManualPostImagePath(string filename);

        Task<string> GetPrivateStoragePath(params string[] pathParts);

        Task SaveFileAsync(string fullName, byte[] fileBytes);
        
        Task SaveFileAsync(string fullName, Stream stream);

        Task<FileStream> OpenFileAsync(string fullName, FileMode fileMode = FileMode.OpenOrCreate,
            FileAccess fileAccess = FileAccess.ReadWrite);

        Task<byte[]> LoadFileBytesAsync(string fullName);

        Task<string[]> GetManualPostImageFileNames();

        Task DeleteAllFilesAsync();

        Task Delete(string fullName);
    }
}
