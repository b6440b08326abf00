/*
 * Verifies local file storage with a round trip. It writes a generated buffer to a fixed file in
 * private storage, reads it back and compares the bytes, deletes the file, then expects null when
 * reading again. Any exception other than cancellation is logged and turned into an error result,
 * while cancellation propagates to the caller. TryFixAsync only suggests reinstalling and may open
 * the store listing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Storage;
using MetroLog;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public class StorageFilesDiagnosticInspector : IStorageFilesDiagnosticInspector
    {
        private readonly IAppStoreAdapter _appStoreAdapter;
        private readonly ILocalFileStorageService _fileStorage;
        private readonly IBufferGenerator _generator;

        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<StorageFilesDiagnosticInspector>();

        public StorageFilesDiagnosticInspector(IAppStoreAdapter appStoreAdapter, ILocalFileStorageService localFileStorageService, IBufferGenerator bufferGenerator)
        {
            _appStoreAdapter = appStoreAdapter;
            _fileStorage = localFileStorageService;
            _generator = bufferGenerator;
        }

        public async Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            try
            {
                // save a random file to the storage
                // read it
                var generatedBuffer = _generator.GenerateBufferFromSeed();
                // Type.Name carries no namespace, so every run uses the same fixed file name.
                var fileName = typeof(StorageFilesDiagnosticInspector).Name.Replace('.', '_');
                var filePath = await _fileStorage.GetPrivateStoragePath("data", fileName + ".dat");

                await _fileStorage.SaveFileAsync(filePath, generatedBuffer);

                // Cancellation is checked only between storage steps. A cancelled token therefore
                // does not interrupt a save or load already under way, and it leaves the written
                // file in place.
                token.ThrowIfCancellationRequested();

                var content = await _fileStorage.LoadFileBytesAsync(filePath);

                // A mismatch returns before Delete runs, so the test file is left behind.
                if (!generatedBuffer.SequenceEqual(content))
                {
                    return DiagnosticResult.Error("A problem with reading file content from the storage");
                }

                await _fileStorage.Delete(filePath);

                token.ThrowIfCancellationRequested();

                var contentAfterDelete = await _fileStorage.LoadFileBytesAsync(filePath);

                // To pass, the load after the delete must return null.
                if (contentAfterDelete != default(byte[]))
                {
                    return DiagnosticResult.Error("A problem with deleting files from the storage");
                }

                return DiagnosticResult.Passed();
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                _logger.Error("The diagnotic failed with exception", e);
                return DiagnosticResult.Error("A problem with the files storage: " + e.Message);
            }

        }

        public async Task<DiagnosticResult> TryFixAsync(Page page)
        {
            if (await page.DisplayAlert("Storage diagnostics", $"Please reinstall the Gardaria application from the {(Device.RuntimePlatform == Device.iOS ? "AppStore" : "Google Play")}", $"Open {(Device.RuntimePlatform == Device.iOS ? "AppStore" : "Google Play")}", "Close"))
            {
                await _appStoreAdapter.OpenStoreListingAsync(IAppStoreAdapter.StoreApp.GardaRia);
            }

            return null;
        }
    }
}
