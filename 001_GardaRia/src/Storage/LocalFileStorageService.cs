/*
 * Maps file names to paths under one root folder and reads, writes, lists and deletes files there.
 * The path methods only build strings and touch no disk. The open and save methods create any
 * missing parent folders first, so a path from GetPrivateStoragePath or GetManualPostImagePath can
 * be written without preparing folders. Most async signatures return already completed tasks
 * around synchronous work; only the stream writes and copies are awaited.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GardaRia.Storage
{
    /// <summary>
    /// Keeps the app's files under one root folder (the platform's private files folder); manual
    /// post images go in its "images" folder. Folders are created on write.
    /// </summary>
    public class LocalFileStorageService : ILocalFileStorageService
    {
        /// <summary>
        /// Subfolder of the root that GetManualPostImagePath and GetManualPostImageFileNames share,
        /// so names listed by one resolve through the other.
        /// </summary>
        private const string ManualPostImagesFolder = "images";

        private readonly string _rootFolder;

        public LocalFileStorageService(string rootFolder)
        {
            _rootFolder = rootFolder;
        }

        /// <summary>
        /// Only builds the path; the images folder may not exist yet until a save creates it.
        /// </summary>
        public Task<string> GetManualPostImagePath(string filename)
            => Task.FromResult(Path.Combine(_rootFolder, ManualPostImagesFolder, filename));

        /// <summary>
        /// Puts the root in front of the given parts, e.g. ("cache", "a.jpg") gives
        /// root/cache/a.jpg, and no parts give the root itself. A rooted part makes Path.Combine
        /// drop everything before it.
        /// </summary>
        public Task<string> GetPrivateStoragePath(params string[] pathParts)
            => Task.FromResult(Path.Combine(new[] { _rootFolder }.Concat(pathParts).ToArray()));

        public async Task SaveFileAsync(string fullName, byte[] fileBytes)
        {
            // FileMode.Create truncates an existing file, so shorter new content leaves none of
            // the old bytes behind.
            using (var file = await OpenFileAsync(fullName, FileMode.Create, FileAccess.Write))
            {
                await file.WriteAsync(fileBytes, 0, fileBytes.Length);
            }
        }

        public async Task SaveFileAsync(string fullName, Stream stream)
        {
            using (var file = await OpenFileAsync(fullName, FileMode.Create, FileAccess.Write))
            {
                // Copies from the stream's current position to its end; the caller keeps ownership
                // of the source stream.
                await stream.CopyToAsync(file);
            }
        }

        public Task<FileStream> OpenFileAsync(string fullName, FileMode fileMode = FileMode.OpenOrCreate, FileAccess fileAccess = FileAccess.ReadWrite)
        {
            // Creates every missing folder on the path and does nothing for folders that already
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(fullName));
            // FileShare.Read lets others read but not write while the stream is open. The final
            // argument asks for asynchronous I/O with a 4096-byte buffer. The caller owns the
            // returned stream and must dispose it.
            return Task.FromResult(new FileStream(fullName, fileMode, fileAccess, FileShare.Read, 4096, true));
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public async Task<byte[]> LoadFileBytesAsync(string fullName)
        {
            if (!File.Exists(fullName))
            {
                return null;
            }

            using (var file = new FileStream(fullName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            using (var memory = new MemoryStream())
            {
                // The whole file is buffered in memory and returned as one array; an empty file
                // gives an empty array, not null.
                await file.CopyToAsync(memory);
                return memory.ToArray();
            }
        }

        public Task<string[]> GetManualPostImageFileNames()
        {
            var folder = Path.Combine(_rootFolder, ManualPostImagesFolder);
            // Returns bare file names without folders, and an empty array when the images folder
            // was never created.
            return Task.FromResult(Directory.Exists(folder)
                ? Directory.GetFiles(folder).Select(Path.GetFileName).ToArray()
                : new string[0]);
        }

        /// <summary>
        /// Empties the root folder and keeps the folder itself.
        /// </summary>
        public Task DeleteAllFilesAsync()
        {
            if (Directory.Exists(_rootFolder))
            {
                foreach (var file in Directory.GetFiles(_rootFolder))
                {
                    File.Delete(file);
                }

                // Subfolders go recursively with their contents, the images folder included.
                foreach (var folder in Directory.GetDirectories(_rootFolder))
                {
                    Directory.Delete(folder, true);
                }
            }

            return Task.CompletedTask;
        }

        public Task Delete(string fullName)
        {
            // A missing file is not an error; the call just completes.
            if (File.Exists(fullName))
            {
                File.Delete(fullName);
            }

            return Task.CompletedTask;
        }
    }
}
