/*
 * Copies media files into a GardaRia folder at the root of external storage, registers each copy
 * with the MediaStore so the gallery shows it, and removes those copies again. SaveAsync and
 * DeleteAllAsync both run on a thread-pool task and both go through GetExternalStorage, which
 * throws when storage is not mounted. DeleteAllAsync catches that and returns false, while
 * SaveAsync lets it fault the returned task. Images and videos take separate insert paths, which
 * differ in the MediaStore collection and in how the MIME type is found.
 */
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Provider;
using GardaRia.Droid.Helpers;
using GardaRia.Droid.Models;
using GardaRia.Models.API;
using GardaRia.Models.Sharing;
using MetroLog;
using Xamarin.Forms;
using Java.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GardaRia.Droid.Adapters.Sharing
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class DeviceGalleryAdapter : IDeviceGalleryAdapter
    {
        readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<DeviceGalleryAdapter>();

        private Context AppContext => Android.App.Application.Context;
        private Context Context => Activity ?? Android.App.Application.Context;
        private Android.App.Activity Activity => Xamarin.Essentials.Platform.CurrentActivity;

        public Task<bool> DeleteAllAsync()
        {
            return Task.Run(() =>
            {
                _logger.Debug("DeleteAllAsync");
                try
                {
                    var imagesDir = GetExternalStorage(false);
                    if (!imagesDir.Exists())
                    {
                        // Folder does not exist, we can exit now
                        return true;
                    }
                    // Only plain files at the top level are deleted; subdirectories and their
                    // contents are left.
                    var files = imagesDir.ListFiles();
                    foreach (var file in files)
                    {
                        if (!file.IsDirectory)
                        {
                            file.Delete();
                            // Scanning the path after the delete lets the media scanner drop its
                            // index entry for the file that is now gone.
                            MediaScannerConnection.ScanFile(AppContext, new[] { file.AbsolutePath }, null, null);
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    _logger.Error("Exception while deleting images", e);
                    ExtendedCrashReporter.Report(e);
                    return false;
                }
            });
        }

        public Task<IList<PlatformLocalImagePath>> SaveAsync(IEnumerable<LocalImagePath> fileNames)
        {
            return Task.Run<IList<PlatformLocalImagePath>>(() =>
            {
                _logger.Debug("ShareAsync; fileNames = " + string.Join("; ", fileNames));

				// Passing true creates the folder on the first save.
				var targetDir = GetExternalStorage(true);
				var targetPath = targetDir.AbsolutePath;

				var result = new List<PlatformLocalImagePath>();
                long lastTimeMillis = 0;
                // Inputs are handled in reverse, so the first input gets the latest time and name;
                // for example, inputs a then b, handled at 5000 ms, become b as 5000 and a as
                // max(5000, 5001) = 5001.
                foreach (var fileName in fileNames.Reverse())
                {
                    // The current time in milliseconds is both the target file name and the
                    // DateTaken value; a file handled in the same millisecond as the one before
                    // takes the next millisecond, so no two files share a name.
                    var timeMillis = lastTimeMillis = Math.Max(Java.Lang.JavaSystem.CurrentTimeMillis(), lastTimeMillis + 1);

                    var sourceFile = new Java.IO.File(fileName.Original);
                    // The name is the time plus the source's extension, such as 5001.jpg for a
                    // .jpg source; an existing file with that name is removed first so the copy
                    // replaces it.
                    var targetFile = new Java.IO.File(targetPath, $"{timeMillis}{System.IO.Path.GetExtension(fileName.Original)}");
                    if (targetFile.Exists())
                    {
                        targetFile.Delete();
                    }
                    JavaFileExtensions.CopyTo(sourceFile, targetFile);
					
                    Android.Net.Uri url;
					// Videos take their MIME type from the declared type, and images from decoding
					// the copied file's header.
					if (fileName.Type.IsVideo())
                    {
                        url = AddVideoToGallery(targetFile.AbsolutePath, fileName.Type.ToMimeType(), timeMillis);
                    }
                    else
                    {
                        url = AddImageToGallery(targetFile.AbsolutePath, GetImageMimeType(targetFile), timeMillis);
					}
                    // Each entry pairs the input path with the URI of the new MediaStore row.
                    result.Add(new PlatformLocalImagePath(fileName, url));
                }

                return result;
            });
        }

        private Android.Net.Uri AddVideoToGallery(string filePath, string mimeType, long timeMillis)
        {
            // DateTaken is in milliseconds, and Data holds the absolute path of the copy so the
            // MediaStore knows where the file lives; MimeType is left out when it is null.
            var values = new ContentValues();
            values.Put(MediaStore.Video.VideoColumns.DateTaken, timeMillis);
            if (mimeType != null)
            {
                values.Put(MediaStore.Video.VideoColumns.MimeType, mimeType);
            }
            values.Put(MediaStore.Video.VideoColumns.Data, filePath);

            var resolver = AppContext.ContentResolver;
            var inserted = resolver.Insert(MediaStore.Video.Media.ExternalContentUri, values);

            _logger.Debug($"Inserted a video: {inserted}");
            return inserted;
        }

        /// <summary>
        /// Follows the same steps as AddVideoToGallery, against the images collection.
        /// </summary>
        private Android.Net.Uri AddImageToGallery(string filePath, string mimeType, long timeMillis)
        {
            var values = new ContentValues();
            values.Put(MediaStore.Images.ImageColumns.DateTaken, timeMillis);
            if (mimeType != null)
            {
                values.Put(MediaStore.Images.ImageColumns.MimeType, mimeType);
            }
            values.Put(MediaStore.Images.ImageColumns.Data, filePath);

            var resolver = AppContext.ContentResolver;
            var inserted = resolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);

            _logger.Debug($"Inserted an image: {inserted}");
            return inserted;
        }

        private string GetImageMimeType(string filePath)
        {
            return GetImageMimeType(new Java.IO.File(filePath));
        }

        private string GetImageMimeType(Java.IO.File file)
        {
            try
            {
                var options = new BitmapFactory.Options();
                // InJustDecodeBounds makes DecodeStream read only the header and fill in the
                // options without building a bitmap, so OutMimeType is set without decoding the
                // pixels.
                options.InJustDecodeBounds = true;
                var fileUri = Android.Net.Uri.FromFile(file);
                using (var inputStream = AppContext.ContentResolver.OpenInputStream(fileUri))
                {
                    BitmapFactory.DecodeStream(inputStream, null, options);
                }

                // OutMimeType stays null when the format is not recognised, and any exception also
                // yields null; AddImageToGallery then leaves out the MimeType column.
                return options.OutMimeType;
            }
            catch (Exception e)
            {
                _logger.Error("Cannot get MIME type for an image", e);
                return null;
            }
        }

        /// <summary>
        /// Returns the GardaRia folder at the root of external storage and throws
        /// InvalidOperationException when the storage is not mounted.
        /// </summary>
        private Java.IO.File GetExternalStorage(bool allowCreation)
        {
            var state = Android.OS.Environment.ExternalStorageState;
            if (!string.Equals(state, Android.OS.Environment.MediaMounted))
            {
                _logger.Error("Cannot get access to the external storage: state is {0}", state);
                throw new InvalidOperationException("Device storage is not mounted but " + state);
            }

            var rootDir = Android.OS.Environment.ExternalStorageDirectory;
            var dir = new Java.IO.File(rootDir, "GardaRia");
            // Without allowCreation a missing folder is returned as it is, so callers must check
            // Exists themselves.
            if (allowCreation && !dir.Exists())
            {
                dir.Mkdir();
            }

            return dir;
        }
    }
}
