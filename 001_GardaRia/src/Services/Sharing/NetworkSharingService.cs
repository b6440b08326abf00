/*
 * Each share method follows the same order: download images to local files, put text on the
 * clipboard, and hand over to a native sharing target. On success it then records analytics and,
 * for network posts, tells the server. A failed download ends the call with its error before
 * anything is shared. Network-specific steps go through the adapter chosen by the post's
 * NetworkType, while saving, plain sharing and deleting shared images go through the system
 * sharing adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Adapters.Sharing;
using GardaRia.Models.API;
using GardaRia.Models.Sharing;
using GardaRia.Networking;
using GardaRia.Services.Analytics;
using GardaRia.Storage;
using MetroLog;

namespace GardaRia.Services.Sharing
{
    /// <summary>
    /// Shares posts through the adapter of their network (Instagram or Facebook) after downloading
    /// their images and copying their text to the clipboard, and reports posted or cancelled posts
    /// to the server.
    /// </summary>
    public class NetworkSharingService : INetworkSharingService
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<NetworkSharingService>();
        private readonly IManualSharingAdapter _instagramAdapter;
        private readonly IManualSharingAdapter _facebookAdapter;
        private readonly IResourceDownloaderService _resourceDownloader;
        private readonly ILocalFileStorageService _fileStorage;
        private readonly IClipboardAdapter _clipboardAdapter;
        private readonly IApiClient _apiClient;
        private readonly ISystemSharingAdapter _systemSharingAdapter;
        private readonly IAnalyticsService _analyticsService;

        public NetworkSharingService(
            IManualSharingAdapter instagramAdapter,
            IManualSharingAdapter facebookAdapter,
            IResourceDownloaderService resourceDownloader,
            ILocalFileStorageService fileStorage,
            IClipboardAdapter clipboardAdapter,
            IApiClient apiClient,
            ISystemSharingAdapter systemSharingAdapter,
            IAnalyticsService analyticsService)
        {
            _instagramAdapter = instagramAdapter;
            _facebookAdapter = facebookAdapter;
            _resourceDownloader = resourceDownloader;
            _fileStorage = fileStorage;
            _clipboardAdapter = clipboardAdapter;
            _apiClient = apiClient;
            _systemSharingAdapter = systemSharingAdapter;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// Only Instagram and Facebook have adapters. Any other NetworkType throws, and the callers
        /// below let that exception through.
        /// </summary>
        private IManualSharingAdapter GetAdapter(NetworkType type)
        {
            switch (type)
            {
                case NetworkType.Instagram:
                    return _instagramAdapter;
                case NetworkType.Facebook:
                    return _facebookAdapter;
                default:
                    throw new NotSupportedException($"{type} cannot be shared to");
            }
        }

        public Task<SharingPermissionResult> AskForSavingPermission() => _systemSharingAdapter.AskForGalleryPermission();

        public Task<SharingPermissionResult> AskForSharingPermissionsAsync(ManualNetworkSharingData sharingData)
            => GetAdapter(sharingData.NetworkType).AskForPermissionsAsync(sharingData);

        public async Task<GallerySavingResult> SaveImageAsync(Guid id, string url, CancellationToken token = default)
        {
            // The download gives a local file path. On failure, its error description becomes the
            // saving result's error and no image is saved.
            var download = await _resourceDownloader.DownloadResourceAsync(id, url, token);
            if (!download.IsOk)
            {
                return new GallerySavingResult(null, download.Error.Description);
            }

            var result = await _systemSharingAdapter.SaveImageAsync(download.Data);
            if (result.IsOk)
            {
                // Analytics are recorded only for a save that succeeded, keyed by the source url.
                _analyticsService.ImageSystemSave(url);
            }

            return result;
        }

        /// <summary>
        /// The share sheet takes only the image, so the caption goes to the clipboard.
        /// </summary>
        public async Task<NetworkSharingResult> ShareImageAsync(Guid id, string url, string caption, CancellationToken token = default)
        {
            var download = await _resourceDownloader.DownloadResourceAsync(id, url, token);
            if (!download.IsOk)
            {
                return NetworkSharingResult.Failed(download.Error.Description);
            }

            // A null or empty caption leaves the clipboard as it was.
            if (!string.IsNullOrEmpty(caption))
            {
                _clipboardAdapter.CopyToClipboard(caption);
            }

            var result = await _systemSharingAdapter.ShareImageAsync(download.Data);
            if (result.Shared)
            {
                _analyticsService.ImageSystemShare(url);
            }

            return result;
        }

        public async Task<NetworkSharingResult> SharePostAsync(ManualNetworkSharingData post, CancellationToken token = default)
        {
            var adapter = GetAdapter(post.NetworkType);
            // Checked before any download, so no files are fetched when the target app is missing.
            if (!adapter.IsAppAvailable)
            {
                return NetworkSharingResult.NoTargetApp;
            }

            // The urls are always passed on, even when the adapter wants no files. A post without
            // images gives empty lists.
            var imageUrls = post.Images?.Select(i => i.Url).ToList() ?? new List<string>();
            var imagePaths = new List<LocalImagePath>();
            // The adapter decides for each post whether local copies of the images are needed.
            var downloadImages = adapter.ShouldDownloadImages(post);
            if (downloadImages)
            {
                foreach (var image in post.Images ?? Enumerable.Empty<ImageJsoModel>())
                {
                    // Images download in order. The first failure ends the share with that
                    // download's error, before anything is copied or shared.
                    var download = await _resourceDownloader.DownloadResourceAsync(image.Id, image.Url, token);
                    if (!download.IsOk)
                    {
                        return NetworkSharingResult.Failed(download.Error.Description);
                    }

                    imagePaths.Add(download.Data);
                }
            }

            var text = adapter.GetTextForClipboard(post);
            // Copied before ShareAsync, so the text is already on the clipboard when the target
            // app opens.
            if (!string.IsNullOrEmpty(text))
            {
                _clipboardAdapter.CopyToClipboard(text);
            }

            // The local paths are passed only when images were downloaded; otherwise the adapter
            // gets only the urls.
            var result = await adapter.ShareAsync(downloadImages
                ? new NativeSharingData(post.Caption, post.Url, imageUrls, imagePaths)
                : new NativeSharingData(post.Caption, post.Url, imageUrls));
            if (result.Shared)
            {
                // Analytics are recorded before the server is told, so a post counts in analytics
                // even when marking it fails.
                _analyticsService.Post(post.PostId, post.NetworkType);

                // The post has left the app already, so a failed report only gets logged.
                var marked = await _apiClient.MarkAsPostedAsync(post.PostId, post.NetworkId, token);
                if (!marked.IsOk)
                {
                    _logger.Warn("Post {0} was shared but not marked as posted: {1}", post.PostId, marked.Error);
                }
            }

            return result;
        }

        public async Task<bool> CancelPostAsync(ManualNetworkSharingData post, CancellationToken token = default)
        {
            // Analytics record the cancel only when the server accepts it, and the returned value
            // is the server's answer.
            var response = await _apiClient.MarkAsCancelledAsync(post.PostId, post.NetworkId, token);
            if (response.IsOk)
            {
                _analyticsService.CancelPost(post.PostId, post.NetworkType);
            }

            return response.IsOk;
        }

        /// <summary>
        /// The API offers no snooze, so snoozing always fails.
        /// </summary>
        public Task<DateTime?> SnoozePostAsync(ManualNetworkSharingData post, CancellationToken token = default)
        {
            _logger.Warn("Snoozing post {0} is not supported by the API", post.PostId);
            return Task.FromResult<DateTime?>(null);
        }

        /// <summary>
        /// Downloaded files are named after their image id, which tells the obsolete ones.
        /// </summary>
        public async Task DeleteObsoleteImagesAsync(PostsResponseSectionModel data, CancellationToken token = default)
        {
            // Ids are formatted with "N", which gives 32 hex digits without hyphens, to compare
            // with stored file names. Null data or a section without posts gives an empty set, so
            // every stored post image is deleted.
            var imageIds = new HashSet<string>((data?.Posts ?? new List<PostJsoModel>())
                .SelectMany(p => p.Images ?? new List<ImageJsoModel>())
                .Select(i => i.Id.ToString("N")));

            foreach (var fileName in await _fileStorage.GetManualPostImageFileNames())
            {
                // Checked once per file, so cancelling stops between deletions and the files not
                // yet reached stay.
                token.ThrowIfCancellationRequested();
                // The name up to its first dot is taken as the id, so "<id>.jpg" gives "<id>". A
                // name with no dot is compared whole.
                if (!imageIds.Contains(fileName.Split('.')[0]))
                {
                    await _fileStorage.Delete(await _fileStorage.GetManualPostImagePath(fileName));
                }
            }
        }

        /// <summary>
        /// The token is not passed to the adapter, so this call is not cancelled through it.
        /// </summary>
        public Task<bool> DeleteDeviceImagesAsync(CancellationToken token = default) => _systemSharingAdapter.DeleteAllSharedAsync();

        public Task<bool> ShareTextAsync(string text) => _systemSharingAdapter.ShareTextAsync(text);

        public Task<bool> ShareEmailAsync(string to, string subject, string body) => _systemSharingAdapter.ShareEmailAsync(to, subject, body);
    }
}
