/*
 * Wraps content shared into the app from another Android app: text, a URL and an optional URI for
 * an attachment. Attachment bytes, stream, size and MIME type are all read through the
 * ContentResolver of the current activity, or of the application context when there is no
 * activity. The MIME type is looked up once and cached, and the JPEG preview depends on it,
 * producing a thumbnail only for video. AskForPermissionsAsync requests storage permission only
 * where a file URI would need it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Webkit;
using GardaRia.Adapters;
using GardaRia.Droid.Helpers;
using GardaRia.Helpers;
using GardaRia.Models.Sharing;
using MetroLog;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms.Internals;
using Uri = Android.Net.Uri;

namespace GardaRia.Droid.Models
{
    [Preserve(AllMembers = true)]
    public class ExternalPostData : IExternalPostData
    {
        private ILogger _loggerInstance;
        /// <summary>
        /// Created on first use and reused afterwards.
        /// </summary>
        private ILogger Logger => _loggerInstance = _loggerInstance ?? LogManagerFactory.DefaultLogManager.GetLogger<IExternalPostData>();

        private readonly IUniformTypeAdapter _uniformTypeAdapter;
        private readonly IPermissions _permissions;

        private readonly string _text;
        private readonly string _url;
        private readonly Uri _imageUri;

        /// <summary>
        /// Holds the resolved MIME type; a null result is not cached, so the lookup repeats on
        /// every read until it returns a value.
        /// </summary>
        private string _cachedMimeType;

        public ExternalPostData(IUniformTypeAdapter uniformTypeAdapter, IPermissions permissions, string text, string url, Uri imageUri)
        {
            _uniformTypeAdapter = uniformTypeAdapter;
            _permissions = permissions;
            _text = text;
            _url = url;
            _imageUri = imageUri;
        }

        public string Text => _text;
        public string Url => _url;
        /// <summary>
        /// Null when there is no attachment URI.
        /// </summary>
        public string AttachmentFileName => _imageUri?.LastPathSegment;

        public string AttachmentMimeType {
            get { return _cachedMimeType = _cachedMimeType ?? GetMimeTypeFromUriContent(); }
        }

        /// <summary>
        /// Prefers the current activity and falls back to the application context when no activity
        /// is available.
        /// </summary>
        private Context Context => Activity ?? Android.App.Application.Context;
        private Android.App.Activity Activity => Xamarin.Essentials.Platform.CurrentActivity;

        public async Task<byte[]> GetAttachmentAsync()
        {
            byte[] bytes = null;

            // Reading runs off the calling thread; errors are logged and rethrown, so the awaiting
            // caller sees the original exception.
            await Task.Run(() =>
            {
                try
                {
                    using (var fileStream = Context.ContentResolver.OpenInputStream(_imageUri))
                    {
                        bytes = fileStream.ReadAllBytes();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Cannot convert content stream to base64", ex);
                    throw;
                }
            });

            return bytes;
        }

        public Task<Stream> GetAttachmentAsStreamAsync()
        {
            try
            {
                // The stream is opened synchronously and handed over open, so the caller owns it
                // and must dispose it.
                var fileStream = Context.ContentResolver.OpenInputStream(_imageUri);
                return Task.FromResult(fileStream);
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot get the URI's stream", ex);
                throw;
            }
        }

        public Task<byte[]> GetAttachmentJpegPreviewAsync()
        {
            // Task.Run unwraps the inner task, so callers receive the thumbnail bytes directly; a
            // missing or non-video type, or any failure, yields null instead of an exception.
            return Task.Run(() =>
            {
                if (AttachmentMimeType == null || !AttachmentMimeType.StartsWith("video"))
                {
                    return Task.FromResult<byte[]>(null);
                }

                //Read video metadata
                var metadata = new MediaMetadataRetriever();
                try
                {
                    metadata.SetDataSource(Android.App.Application.Context, _imageUri);

                    //Get video thumbnail (bitmap)
                    var thumbnailBitmap = metadata.FrameAtTime;

                    //Compress bitmap to jpeg
                    byte[] thumbnailBytes;
                    using (var ms = new MemoryStream())
                    {
                        // Compresses at quality 95 on a 0 to 100 scale, then recycles the bitmap
                        // to free its native memory.
                        thumbnailBitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, ms);
                        thumbnailBytes = ms.ToArray();
                    }

                    thumbnailBitmap.Recycle();

                    return Task.FromResult(thumbnailBytes);
                }
                catch (Exception ex)
                {
                    Logger.Error("Cannot get the video thumbnail", ex);
                    return Task.FromResult<byte[]>(null);
                }
                finally
                {
                    // Runs on success and on failure alike, so the retriever's native resources
                    // are always freed.
                    metadata.Release();
                }
            });
        }

        public Task<long> GetAttachmentSizeAsync()
        {
            try
            {
                // Queries all columns of the URI, then reads the size from the first row's _size
                // column, the name used for OpenableColumns.SIZE.
                using var returnCursor = Context.ContentResolver.Query(_imageUri, null, null, null, null);

                const string openableColumnsSize = "_size";

                var sizeIndex = returnCursor.GetColumnIndex(openableColumnsSize);

                returnCursor.MoveToFirst();

                var size = returnCursor.GetLong(sizeIndex);

                return Task.FromResult(size);
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot get the URI's size", ex);
                throw;
            }
        }

        private string GetMimeTypeFromUri()
        {
            return _uniformTypeAdapter.GetMimeType(MimeTypeMap.GetFileExtensionFromUrl(_imageUri.ToString()));
        }

        private string GetMimeTypeFromUriContent()
        {
            // Asks the content provider for the MIME type, which is null when the provider does
            // not know it.
            return Context.ContentResolver.GetType(_imageUri);
        }

        public async Task<bool> AskForPermissionsAsync()
        {
            // No permissions required when scoped storage is available
            if (ApiHelper.HasScopedStorage)
            {
                return true;
            }

            // No permissions required on older devices
            if (!ApiHelper.HasRuntimePermissions)
            {
                return true;
            }

            // Only a file-scheme URI triggers the storage prompt; content URIs and a null URI pass
            // without asking, and a refusal returns false.
            var isFileUri = _imageUri?.Scheme == "file";
            if (isFileUri)
            {
                var askSuccess = await _permissions.AskForStoragePermissionAsync();
                if (!askSuccess)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
