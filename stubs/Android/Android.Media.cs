// Stands in for Mono.Android's ContentResolver, Android.Database, Android.Provider.MediaStore and Android.Media:
// file:// and content:// URIs read and write real files under the phone's data folder, and MediaStore is an
// in-memory table whose rows' files live in the phone's external storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Database;
using AndroidStandIn;
using AUri = Android.Net.Uri;

namespace Android.Content
{
    /// <summary>URIs handed out by FileProvider or Phone.ShareFile map to their file, content://media/... to
    /// MediaStore rows, any other content://authority/path to {data folder}/content/authority/path, and
    /// file:// to the path itself.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        internal static readonly Dictionary<string, string> SharedFiles = new Dictionary<string, string>();

        public AUri Insert(AUri url, ContentValues values) => MediaTable.Insert(url, values.Values);
        public int Update(AUri uri, ContentValues values, string where, string[] selectionArgs) => MediaTable.Update(uri, values.Values, where, selectionArgs);
        public int Delete(AUri url, string where, string[] selectionArgs) => MediaTable.Delete(url, where, selectionArgs);
        public Stream OpenInputStream(AUri uri) => File.OpenRead(ExistingPath(uri));
        /// <summary>
        /// The mode is ignored and the returned descriptor is not bound to the file: this stub only
        /// checks that the file exists. Android instead opens the file in the given mode.
        /// </summary>
        public OS.ParcelFileDescriptor OpenFileDescriptor(AUri uri, string mode)
        {
            ExistingPath(uri);
            return new OS.ParcelFileDescriptor();
        }

        public string GetType(AUri url) =>
            MediaTable.IsMedia(url) ? MediaTable.Row(url)?["mime_type"]?.ToString() : PathOf(url) is string path ? MediaTable.MimeOf(path) : null;

        public Stream OpenOutputStream(AUri uri)
        {
            var path = PathOf(uri) ?? throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        /// <summary>MediaStore rows, or for another content URI its file's "_display_name" and "_size"; a file://
        /// URI has no provider, so null.</summary>
        public ICursor Query(AUri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (MediaTable.IsMedia(uri))
            {
                return MediaTable.Query(uri, projection, selection, selectionArgs);
            }

            var path = uri.Scheme == "content" ? PathOf(uri) : null;

            if (path == null || !File.Exists(path))
            {
                return null;
            }

            var row = new Dictionary<string, object> { ["_display_name"] = Path.GetFileName(path), ["_size"] = new FileInfo(path).Length };
            return new Cursor(projection ?? row.Keys.ToArray(), new[] { row });
        }

        internal static string ExistingPath(AUri uri) =>
            PathOf(uri) is string path && File.Exists(path) ? path : throw new Java.IO.FileNotFoundException(uri + ": open failed: ENOENT (No such file or directory)");

        internal static string PathOf(AUri uri)
        {
            lock (SharedFiles)
            {
                if (SharedFiles.TryGetValue(uri.ToString(), out var shared))
                {
                    return shared;
                }
            }

            return uri.Scheme == "file" ? uri.Path
                : MediaTable.IsMedia(uri) ? MediaTable.Row(uri)?["_data"]?.ToString()
                : uri.Scheme == "content" ? Path.Combine(new[] { Phone.DataDir, "content", uri.Authority }.Concat(uri.PathSegments).ToArray())
                : null;
        }
    }
}

namespace Android.Database
{
    public enum FieldType
    {
        Null = 0, Integer = 1, Float = 2, String = 3, Blob = 4
    }

    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string[] GetColumnNames();
        FieldType GetType(int columnIndex);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        float GetFloat(int columnIndex);
        byte[] GetBlob(int columnIndex);
    }

    /// <summary>Rows of values under named columns (a missing value reads as null).</summary>
    internal sealed class Cursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly List<Dictionary<string, object>> _rows;
        private int _position = -1;

        public Cursor(string[] columns, IEnumerable<Dictionary<string, object>> rows)
        {
            _columns = columns;
            _rows = rows.ToList();
        }

        public int Count => _rows.Count;
        public bool MoveToFirst() => Move(0);
        public bool MoveToNext() => Move(_position + 1);
        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
        public string[] GetColumnNames() => (string[])_columns.Clone();
        public string GetString(int columnIndex) => Value(columnIndex)?.ToString();
        public int GetInt(int columnIndex) => (int)GetLong(columnIndex);
        public long GetLong(int columnIndex) => Convert.ToInt64(Value(columnIndex) ?? 0L);
        public float GetFloat(int columnIndex) => Convert.ToSingle(Value(columnIndex) ?? 0f);
        public byte[] GetBlob(int columnIndex) => Value(columnIndex) as byte[];

        public FieldType GetType(int columnIndex) =>
            Value(columnIndex) switch { null => FieldType.Null, byte[] _ => FieldType.Blob, string _ => FieldType.String, float _ => FieldType.Float, double _ => FieldType.Float, _ => FieldType.Integer };

        private bool Move(int position) => (_position = Math.Min(position, _rows.Count)) < _rows.Count;

        /// <summary>
        /// Reading with the cursor before the first row or after the last throws
        /// InvalidOperationException here. Android throws CursorIndexOutOfBoundsException in that
        /// case.
        /// </summary>
        private object Value(int columnIndex) =>
            _position >= 0 && _position < _rows.Count ? (_rows[_position].TryGetValue(_columns[columnIndex], out var v) ? v : null) : throw new InvalidOperationException("Index " + _position + " requested, with a size of " + _rows.Count);
    }
}

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object
    {
        public const string VolumeExternalPrimary = "external_primary";

        public class MediaColumns
        {
            public const string Data = "_data";
            public const string DisplayName = "_display_name";
            public const string Title = "title";
            public const string MimeType = "mime_type";
            public const string DateAdded = "date_added";
            public const string DateModified = "date_modified";
            public const string DateTaken = "datetaken";
            public const string RelativePath = "relative_path";
            public const string IsPending = "is_pending";
        }

        public sealed class Images : Java.Lang.Object
        {
            public class ImageColumns : MediaColumns
            {
            }

            public sealed class Media : Java.Lang.Object
            {
                public static AUri ExternalContentUri => GetContentUri("external");
                public static AUri GetContentUri(string volumeName) => AUri.Parse("content://media/" + volumeName + "/images/media");
            }
        }

        public sealed class Video : Java.Lang.Object
        {
            public class VideoColumns : MediaColumns
            {
            }

            public sealed class Media : Java.Lang.Object
            {
                public static AUri ExternalContentUri => GetContentUri("external");
                public static AUri GetContentUri(string volumeName) => AUri.Parse("content://media/" + volumeName + "/video/media");
            }
        }
    }
}

namespace Android.Media
{
    public class MediaScannerConnection : Java.Lang.Object
    {
        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, AUri uri);
        }

        /// <summary>Adds files that exist to MediaStore if missing, drops the rows of files that are gone, then
        /// calls back on the main thread.</summary>
        public static void ScanFile(Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
            {
                var uri = MediaTable.Scan(Path.GetFullPath(path));
                MainThread.Post(() => callback?.OnScanCompleted(path, uri));
            }
        }
    }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        private string _path;

        public virtual void SetDataSource(Content.Context context, AUri uri) => _path = Android.Content.ContentResolver.ExistingPath(uri);

        /// <summary>Videos are not decoded: an existing source gives a 1x1 grey frame.</summary>
        public virtual Graphics.Bitmap FrameAtTime => _path == null ? null : Graphics.Bitmap.Placeholder();

        public virtual void Release() => _path = null;
    }

    public enum RingtoneType
    {
        Notification = 2
    }

    public class RingtoneManager : Java.Lang.Object
    {
        /// <summary>
        /// The type is not looked at: this always gives the notification sound's settings URI.
        /// </summary>
        public static AUri GetDefaultUri(RingtoneType type) => AUri.Parse("content://settings/system/notification_sound");
    }
}

namespace AndroidStandIn
{
    /// <summary>MediaStore's image and video rows on the one external volume ("external" and "external_primary"
    /// name the same). A row's file is its "_data" column; a row inserted without one gets a file at
    /// {external storage}/{relative_path}/{_display_name}; relative_path is kept with a trailing slash, as MediaStore
    /// keeps it. Collection queries leave out pending rows.</summary>
    internal static class MediaTable
    {
        private static readonly List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
        private static long _nextId = 1000;

        public static void Clear()
        {
            lock (Rows)
            {
                Rows.Clear();
            }
        }

        public static bool IsMedia(AUri uri) => uri.Scheme == "content" && uri.Authority == "media";

        public static string MimeOf(string path) => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(path).TrimStart('.').ToLowerInvariant());

        public static AUri Insert(AUri uri, Dictionary<string, object> values)
        {
            var (volume, kind, _) = Parse(uri);

            lock (Rows)
            {
                var row = new Dictionary<string, object>(values) { ["_id"] = _nextId++, ["kind"] = kind };
                var mime = values.TryGetValue("mime_type", out var m) ? m?.ToString() : null;
                var folder = values.TryGetValue("relative_path", out var r) ? r.ToString() : kind == "images" ? "Pictures" : "Movies";
                var name = values.TryGetValue("_display_name", out var n) ? n.ToString() : row["_id"] + "." + Android.Webkit.MimeTypeMap.Singleton.GetExtensionFromMimeType(mime ?? string.Empty);
                var path = values.TryGetValue("_data", out var d) ? Path.GetFullPath(d.ToString()) : Path.Combine(Phone.ExternalStorageDir, folder, name);
                row["_data"] = path;
                row["_display_name"] = Path.GetFileName(path);
                row["relative_path"] = folder.TrimEnd('/') + "/";
                row["mime_type"] = mime ?? MimeOf(path);
                row["is_pending"] = values.TryGetValue("is_pending", out var p) ? p : 0L;
                row["date_added"] = values.TryGetValue("date_added", out var a) ? a : DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                Rows.Add(row);
                return AUri.Parse("content://media/" + volume + "/" + kind + "/media/" + row["_id"]);
            }
        }

        public static ICursor Query(AUri uri, string[] projection, string selection, string[] args)
        {
            lock (Rows)
            {
                var single = Parse(uri).Id != null;
                var rows = Match(uri, selection, args).Where(r => single || !Equals(r["is_pending"], 1L))
                    .Select(r => new Dictionary<string, object>(r) { ["_size"] = File.Exists(r["_data"].ToString()) ? new FileInfo(r["_data"].ToString()).Length : 0L }).ToList();
                return new Cursor(projection ?? rows.SelectMany(r => r.Keys).Distinct().ToArray(), rows);
            }
        }

        public static int Update(AUri uri, Dictionary<string, object> values, string where, string[] args)
        {
            lock (Rows)
            {
                var rows = Match(uri, where, args);
                // Values are only copied into the matched rows. Changing "_display_name" or
                // "relative_path" leaves the file where it is, whereas Android's MediaStore moves
                // or renames the file to match.
                rows.ForEach(r => values.ToList().ForEach(v => r[v.Key] = v.Value));
                return rows.Count;
            }
        }

        /// <summary>Deletes the rows and their files.</summary>
        public static int Delete(AUri uri, string where, string[] args)
        {
            lock (Rows)
            {
                var rows = Match(uri, where, args);
                rows.ForEach(r => File.Delete(r["_data"].ToString()));
                return Rows.RemoveAll(rows.Contains);
            }
        }

        public static Dictionary<string, object> Row(AUri uri)
        {
            lock (Rows)
            {
                return Parse(uri).Id == null ? null : Match(uri, null, null).FirstOrDefault();
            }
        }

        public static AUri Scan(string path)
        {
            lock (Rows)
            {
                var existing = Rows.FirstOrDefault(r => (string)r["_data"] == path);

                if (!File.Exists(path))
                {
                    Rows.RemoveAll(r => (string)r["_data"] == path);
                    return null;
                }

                // A scanned file that is not video goes into the images table, audio included.
                // Android's scanner would put audio in its audio collection.
                var kind = existing?["kind"] ?? ((MimeOf(path) ?? string.Empty).StartsWith("video/") ? "video" : "images");
                return existing != null ? AUri.Parse("content://media/external/" + kind + "/media/" + existing["_id"])
                    : Insert(AUri.Parse("content://media/external/" + kind + "/media"), new Dictionary<string, object> { ["_data"] = path });
            }
        }

        private static (string Volume, string Kind, long? Id) Parse(AUri uri)
        {
            var s = uri.PathSegments;
            // Only the images and video collections exist here. Audio, downloads and files URIs
            // throw ArgumentException, which Android's MediaStore accepts.
            return s.Count >= 3 && (s[1] == "images" || s[1] == "video") && s[2] == "media"
                ? (s[0], s[1], s.Count > 3 ? long.Parse(s[3]) : (long?)null)
                : throw new ArgumentException("Unknown URL " + uri);
        }

        /// <summary>Understands selections made of "column = ?" or "column = 'text'" conditions joined by AND.</summary>
        private static List<Dictionary<string, object>> Match(AUri uri, string selection, string[] args)
        {
            var (_, kind, id) = Parse(uri);
            var argIndex = 0;
            // Any selection Android's SQLite would accept but that falls outside "column = value"
            // joined by AND throws here, for example OR, LIKE, IN or "<". Values are compared as
            // strings, so a stored long 5 matches both "5" and '5'.
            var conditions = Regex.Split(selection ?? string.Empty, @"\s+AND\s+", RegexOptions.IgnoreCase).Where(p => p.Trim().Length > 0).Select(part =>
            {
                var m = Regex.Match(part.Trim(), @"^(\w+)\s*=\s*(\?|'[^']*'|-?\d+)$");
                var expected = !m.Success ? throw new ArgumentException("The stand-in MediaStore does not understand the selection: " + part)
                    : m.Groups[2].Value == "?" ? args[argIndex++] : m.Groups[2].Value.Trim('\'');
                return (Column: m.Groups[1].Value, Expected: expected);
            }).ToList();
            return Rows.Where(r => (string)r["kind"] == kind && (id == null || (long)r["_id"] == id)
                && conditions.All(c => (r.TryGetValue(c.Column, out var v) ? v?.ToString() : null) == c.Expected)).ToList();
        }
    }
}
