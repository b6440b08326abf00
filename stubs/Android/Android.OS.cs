// Stands in for Mono.Android's Android.OS, Android.Runtime and Android.Util: Bundle keeps its values,
// Build.VERSION.SdkInt is the level the phone plays, Environment points into the phone's data folder,
// Patterns.WebUrl really tests URLs.
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidStandIn;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _values;

        public Bundle() => _values = new Dictionary<string, object>();

        public Bundle(Bundle other) => _values = new Dictionary<string, object>(other._values);

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        /// <summary>The value under the key: a string, int, bool, double, IParcelable or list of IParcelable.</summary>
        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public void PutDouble(string key, double value) => _values[key] = value;
        public void PutParcelable(string key, IParcelable value) => _values[key] = value;
        /// <summary>
        /// The list is copied, so later changes to the caller's list do not show in the bundle.
        /// Android's Bundle keeps the list object itself.
        /// </summary>
        public void PutParcelableArrayList(string key, IList<IParcelable> value) => _values[key] = value?.ToList();
        public string GetString(string key) => Get(key) as string;
        public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;

        public override string ToString() =>
            "Bundle[{" + string.Join(", ", _values.Select(p => p.Key + "=" + (p.Value is IEnumerable<IParcelable> list ? "[" + string.Join(", ", list) + "]" : p.Value ?? "null"))) + "}]";
    }

    public enum BuildVersionCodes
    {
        M = 23, N = 24, NMr1 = 25, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.SdkInt;
            public static string Release => Phone.AndroidRelease;
        }

        /// <summary>
        /// These are fixed emulator values. They do not follow the SDK level or release that the
        /// phone reports through VERSION.
        /// </summary>
        public static string Manufacturer => "Google";
        public static string Model => "sdk_gphone64_x86_64";
        public static string Device => "emu64xa";
    }

    public class Environment : Java.Lang.Object
    {
        public const string MediaMounted = "mounted";
        public static string DirectoryPictures { get; set; } = "Pictures";
        public static string DirectoryMovies { get; set; } = "Movies";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.ExternalStorageDir);
        public static string ExternalStorageState => Phone.ExternalStorageState;
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor() { }

        /// <summary>
        /// A fresh descriptor that is not tied to any opened file. Android's gives the handle of
        /// the file that was opened.
        /// </summary>
        public virtual Java.IO.FileDescriptor FileDescriptor { get; } = new Java.IO.FileDescriptor();
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message = null) : base(message) { }
    }

    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }

    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
    }

    public class Patterns : Java.Lang.Object
    {
        /// <summary>Web URLs as android.util.Patterns.WEB_URL takes them: an optional http/https/rtsp scheme and user
        /// info, a host that is a dotted name with an alphabetic top-level domain or an IPv4 address, an optional
        /// port, then any path, query or fragment.</summary>
        public static Java.Util.Regex.Pattern WebUrl { get; } = Java.Util.Regex.Pattern.Compile(
            @"(?i)(?:(?:https?|rtsp)://(?:[\w\-.~%!$&'()*+,;=:]+@)?)?"
            + @"(?:(?:[\p{L}\p{N}](?:[\p{L}\p{N}\-]{0,61}[\p{L}\p{N}])?\.)+\p{L}{2,63}|\d{1,3}(?:\.\d{1,3}){3})(?::\d{1,5})?(?:[/?#]\S*)?");
    }
}
