/*
 * Saves images and videos into GardaRia albums of the shared MediaStore and deletes them again,
 * writing the targets through the content resolver rather than file paths. SaveAsync stamps each
 * item with a time and picks the image or video path by MIME type. It then inserts a pending row,
 * streams the source file into it, writes EXIF dates for some images and clears the pending flag.
 * DeleteAllAsync queries each collection for rows whose relative path equals the album path and
 * deletes them one by one, so the album strings must match what saving stored.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using AndroidX.ExifInterface.Media;
using GardaRia.Adapters;
using GardaRia.Droid.Helpers;
using GardaRia.Models.API;
using GardaRia.Models.Sharing;
using MetroLog;
using Xamarin.Forms;
using System;
using System.IO;
using System.Threading.Tasks;
using GardaRia.Droid.Models;
using System.Collections.Generic;
using System.Linq;

namespace GardaRia.Droid.Adapters.Sharing
{
	[Xamarin.Forms.Internals.Preserve(AllMembers = true)]
	public class MediaStoreAdapter : IDeviceGalleryAdapter
	{
		readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<MediaStoreAdapter>();

		/// <summary>
		/// Supplies the MIME type that decides whether an item is saved as an image or as a video.
		/// </summary>
		private readonly IUniformTypeAdapter _uniformTypeAdapter;

		private Context AppContext => Android.App.Application.Context;

		/// <summary>
		/// Relative paths must match those stored in MediaStore exactly, trailing slash included,
		/// because deletion filters on equal strings.
		/// </summary>
		string GardaRiaImagesAlbumPath => (Android.OS.Environment.DirectoryPictures ?? "Pictures") + "/GardaRia/";

		/// <summary>
		/// The same exact-match rule applies as for the images path; the fallback covers a null
		/// DirectoryMovies.
		/// </summary>
		string GardaRiaVideosAlbumPath => (Android.OS.Environment.DirectoryMovies ?? "Movies") + "/GardaRia/";

		public MediaStoreAdapter(IUniformTypeAdapter uniformTypeAdapter)
		{
			_uniformTypeAdapter = uniformTypeAdapter;
		}

		public Task<IList<PlatformLocalImagePath>> SaveAsync(IEnumerable<LocalImagePath> fileNames)
		{
			return Task.Run<IList<PlatformLocalImagePath>>(() =>
			{
				_logger.Debug("SaveAsync; fileNames = " + string.Join("; ", fileNames));

				var result = new List<PlatformLocalImagePath>();
				// The list is reversed so the first input gets the latest time.
				var files = fileNames.Reverse().ToList();

				int step = 1000;

				var baseTimeMillis = Java.Lang.JavaSystem.CurrentTimeMillis();
				// Rounds down to a whole second and steps back one second per file, so each item
				// lands on its own second before now. For example, now = 12,345,678 ms with 3
				// files gives a base of 12,345,000 − 3,000 = 12,342,000, and times of 12,342,000,
				// 12,343,000 and 12,344,000.
				baseTimeMillis = baseTimeMillis - baseTimeMillis % 1000 - files.Count * step;

				_logger.Debug("JavaSystem.CurrentTimeMillis: " + baseTimeMillis);

				for (int i = 0; i < files.Count; i++)
                {
					var file = files[i];
					var timeMillis = baseTimeMillis + step * i;
					var mimeType = _uniformTypeAdapter.GetMimeType(file);
					Android.Net.Uri url;
					// Any other type throws, which faults the task; items saved before it stay in
					// the MediaStore and no result list is returned.
					switch (mimeType.MimeTypeToSharingAttachmentType())
					{
						case SharingAttachmentType.Mp4:
						case SharingAttachmentType.QuickTime:
							url = SaveVideoItem(file, mimeType, timeMillis);
							break;
						case SharingAttachmentType.Jpeg:
						case SharingAttachmentType.Gif:
						case SharingAttachmentType.Png:
							url = SaveImageItem(file, mimeType, timeMillis);
							break;
						default:
							throw new ArgumentException($"Mime type {mimeType} is not supported by MediaStoreAdapter");
					}

					result.Add(new PlatformLocalImagePath(file, url));
				}

				return result;
			});
		}

		private Android.Net.Uri SaveImageItem(LocalImagePath filePath, string mimeType, long atUnixTimeMillis)
		{
			var resolver = AppContext.ContentResolver;

			// DateAdded and DateModified are stored in seconds and DateTaken in milliseconds. The
			// seconds value also prefixes the display name, such as 12342 for the first item in
			// the example above, so names differ within one call.
			long date = atUnixTimeMillis / 1000;
			var displayName = date + "." + filePath.Name;

			var values = new ContentValues();
			values.Put(MediaStore.Images.ImageColumns.RelativePath, GardaRiaImagesAlbumPath);
			values.Put(MediaStore.Images.ImageColumns.DisplayName, displayName);
			values.Put(MediaStore.Images.ImageColumns.Title, displayName);
			values.Put(MediaStore.Images.ImageColumns.MimeType, mimeType);
			values.Put(MediaStore.Images.ImageColumns.DateTaken, atUnixTimeMillis);
			values.Put(MediaStore.Images.ImageColumns.DateAdded, date);
			values.Put(MediaStore.Images.ImageColumns.DateModified, date);
			// IsPending 1 keeps the row hidden from other apps while its bytes are being written.
			values.Put(MediaStore.Images.ImageColumns.IsPending, 1);

			// Inserting into the primary external volume with RelativePath set places the file in
			// the album folder without this code building a file path.
			var sharedUri = MediaStore.Images.Media.GetContentUri(MediaStore.VolumeExternalPrimary);

			var inserted = resolver.Insert(sharedUri, values);

			// The source is read from its local path and copied into the stream that the resolver
			// opens for the new row.
			using (Stream outputStream = resolver.OpenOutputStream(inserted))
			using (FileStream filestream = File.Open(filePath.Original, FileMode.Open))
			{
				filestream.CopyTo(outputStream);
			}

			// EXIF dates are written while the item is still pending, so it is published with them
			// already set.
			if (mimeType == "image/jpeg" || mimeType == "image/png")
			{
				SetJpegExifDate(resolver, inserted, atUnixTimeMillis);
			}

			// Notify a content provider and GC that the file can be published
			values.Clear();
			// Clearing the values first means the update changes only IsPending and leaves the
			// other columns as they were inserted.
			values.Put(MediaStore.Images.ImageColumns.IsPending, 0);
			resolver.Update(inserted, values, null, null);

			return inserted;
		}

        private void SetJpegExifDate(ContentResolver resolver, Android.Net.Uri inserted, long imageUnixTimeMillis)
        {
			// Read-write mode is needed because SaveAttributes rewrites the file through this
			// descriptor.
			using (var file = resolver.OpenFileDescriptor(inserted, "rw"))
			{
                var exif = new ExifInterface(file.FileDescriptor);
                var exifPicTime = GetDateEpochEXIF(imageUnixTimeMillis);
                exif.SetAttribute(ExifInterface.TagDatetimeOriginal, exifPicTime);
                exif.SetAttribute(ExifInterface.TagDatetime, exifPicTime);
                exif.SaveAttributes();
            }
        }

        /// <summary>
        /// Formats a millisecond time in the device's default time zone with a US locale, so the
        /// digits are ASCII. If formatting throws a Java error, the current time is formatted
        /// instead, and the EXIF date then shows the moment of saving.
        /// </summary>
        private string GetDateEpochEXIF(long epochTimeMillis)
		{
			/* EXIF uses this date format with ASCII digits, we use local timezone */
			try
			{
                string exifDateFormat = "yyyy:MM:dd HH:mm:ss";
                var date = new Java.Util.Date(epochTimeMillis);
                var tz = Java.Util.TimeZone.Default;
                Java.Text.DateFormat formatter = new Java.Text.SimpleDateFormat(exifDateFormat, Java.Util.Locale.Us);
                formatter.TimeZone = tz;
                return formatter.Format(date);
            }
			catch (Java.Lang.Throwable)
			{
                return new Java.Text.SimpleDateFormat("yyyy:MM:dd HH:mm:ss", Java.Util.Locale.Us).Format(Java.Util.Calendar.Instance.Time);
			}
        }

        /// <summary>
        /// Follows the same steps as SaveImageItem against the video collection and the videos
        /// album, without the EXIF step.
        /// </summary>
        private Android.Net.Uri SaveVideoItem(LocalImagePath filePath, string mimeType, long atUnixTimeMillis)
		{
            var resolver = AppContext.ContentResolver;

            long date = atUnixTimeMillis / 1000;
			var displayName = date + "." + filePath.Name;

			var values = new ContentValues();
			values.Put(MediaStore.Video.VideoColumns.RelativePath, GardaRiaVideosAlbumPath);
			values.Put(MediaStore.Video.VideoColumns.DisplayName, displayName);
			values.Put(MediaStore.Video.VideoColumns.Title, displayName);
			values.Put(MediaStore.Video.VideoColumns.MimeType, mimeType);
			values.Put(MediaStore.Video.VideoColumns.DateTaken, atUnixTimeMillis);
			values.Put(MediaStore.Video.VideoColumns.DateAdded, date);
			values.Put(MediaStore.Video.VideoColumns.DateModified, date);
			values.Put(MediaStore.Video.VideoColumns.IsPending, 1);

			var sharedUri = MediaStore.Video.Media.GetContentUri(MediaStore.VolumeExternalPrimary);

			var inserted = resolver.Insert(sharedUri, values);

			using (Stream outputStream = resolver.OpenOutputStream(inserted))
			using (FileStream filestream = File.Open(filePath.Original, FileMode.Open))
			{
				filestream.CopyTo(outputStream);
			}

			// Notify a content provider and GC that the file can be published
			values.Clear();
			values.Put(MediaStore.Video.VideoColumns.IsPending, 0);
			resolver.Update(inserted, values, null, null);

			return inserted;
		}

		public Task<bool> DeleteAllAsync()
		{
			// Images are removed before videos. The result is true whenever both passes finish,
			// even if some items could not be deleted; other exceptions fault the task.
			return Task.Run(() =>
			{
				_logger.Debug("DeleteAllAsync");

				ContentResolver resolver = AppContext.ContentResolver;

				using (var cursor = ExecuteAllImagesQuery(resolver))
				{
					DeleteAlbumItems(cursor, (id) =>
					{
						DeleteImageItem(resolver, id);
					});
				}

                using (var cursor = ExecuteAllVideosQuery(resolver))
                {
                    DeleteAlbumItems(cursor, (id) =>
                    {
                        DeleteVideoItem(resolver, id);
                    });
                }

                return true;
			});
		}

		private ICursor ExecuteAllImagesQuery(ContentResolver resolver)
		{
			Android.Net.Uri imagesUri = MediaStore.Images.Media.GetContentUri("external");
			// Only rows whose relative_path equals the images album string are returned; _id and
			// relative_path are the two columns that DeleteAlbumItems reads.
			return resolver.Query(imagesUri, new[] { "_id", "relative_path" }, "relative_path = ?", new[] { GardaRiaImagesAlbumPath }, null);
		}

		private ICursor ExecuteAllVideosQuery(ContentResolver resolver)
		{
			Android.Net.Uri videosUri = MediaStore.Video.Media.GetContentUri("external");
			return resolver.Query(videosUri, new[] { "_id", "relative_path" }, "relative_path = ?", new[] { GardaRiaVideosAlbumPath }, null);
		}

		private int DeleteImageItem(ContentResolver resolver, int id)
		{
			Android.Net.Uri imagesUri = MediaStore.Images.Media.GetContentUri("external");
			// Appending the row id to the collection URI gives that item's own URI, so Delete
			// targets exactly one row.
			Android.Net.Uri uri = ContentUris.WithAppendedId(imagesUri, id);
			return resolver.Delete(uri, null, null);
		}

        private int DeleteVideoItem(ContentResolver resolver, int id)
        {
			Android.Net.Uri videosUri = MediaStore.Video.Media.GetContentUri("external");
			Android.Net.Uri uri = ContentUris.WithAppendedId(videosUri, id);
            return resolver.Delete(uri, null, null);
        }

        /// <summary>
        /// Logs each column of the single row behind uri, using a getter chosen by the column's
        /// type, and then the stream length. A null uri does nothing, and any exception is only
        /// logged.
        /// </summary>
        private void LogMediaStoreItem(Android.Net.Uri uri)
        {
			if (uri is null)
				return;

			var resolver = AppContext.ContentResolver;

            try
            {
				using (var cursor = resolver.Query(uri, null, null, null, null))
				{
					if (cursor.Count == 1)
					{
						cursor.MoveToFirst();
                        _logger.Debug($"Dumping a cursor for {uri}");
                        var names = cursor.GetColumnNames();
                        foreach (var name in names)
                        {
                            var idx = cursor.GetColumnIndex(name);
                            switch (cursor.GetType(idx))
                            {
                                case FieldType.Blob:
                                    _logger.Debug($"{name} : {cursor.GetBlob(idx)}");
                                    break;

                                case FieldType.Float:
                                    _logger.Debug($"{name} : {cursor.GetFloat(idx)}");
                                    break;

                                case FieldType.Integer:
                                    _logger.Debug($"{name} : {cursor.GetInt(idx)}");
                                    break;

                                case FieldType.String:
                                    _logger.Debug($"{name} : {cursor.GetString(idx)}");
                                    break;

                                case FieldType.Null:
                                    _logger.Debug($"{name} : null");
                                    break;

                                default:
                                    _logger.Debug($"{name} : unknown type");
                                    break;
                            }

                        }
                    }

                    using (var stream = resolver.OpenInputStream(uri))
                    {
                        _logger.Debug($"Length: {stream.Length}");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to read {uri} URI", e);
            }
        }

        /// <summary>
        /// Walks each row of the cursor and calls deleteAction with its _id. An empty cursor does
        /// nothing, and the column indexes are looked up once before the loop.
        /// </summary>
        private void DeleteAlbumItems(ICursor cursor, Action<int> deleteAction)
        {
            if (cursor.Count > 0)
            {
                cursor.MoveToFirst();
                int idColumnIndex = cursor.GetColumnIndex("_id");
                int folderColumnIndex = cursor.GetColumnIndex("relative_path");
                do
                {
                    var id = cursor.GetInt(idColumnIndex);
                    var folderName = cursor.GetString(folderColumnIndex);
                    if (folderName != GardaRiaImagesAlbumPath && folderName != GardaRiaVideosAlbumPath)
                    {
                        _logger.Debug("Application got unexpected media item with relative path = " + folderName);
                        // In a do-while loop, continue jumps to the MoveToNext condition, so this
                        // row is skipped rather than ending the loop.
                        continue;
                    }
                    _logger.Debug($"Removing doument {id} / {folderName}");
                    try
                    {
                        deleteAction(id);
                    }
                    catch (Android.App.RecoverableSecurityException securityError)
                    {
                        // A RecoverableSecurityException, thrown when the app lacks access to that
                        // item, is logged and the walk goes on; other exceptions leave the method.
                        _logger.Error("Cannot delete a media file", securityError);
                    }

                } while (cursor.MoveToNext());
            }
        }
    }
}
