// Stands in for the Java.* namespaces of Mono.Android (Java.Lang, Java.IO, Java.Net, Java.Text, Java.Util,
// Java.Util.Regex, Java.Interop): the Java base types the app derives from, catches or calls, over .NET types.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }

        /// <summary>
        /// The handle and ownership are ignored in this stub, whereas in Mono.Android this
        /// constructor binds the object to an existing Java instance.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) { }

        public void Dispose() => Dispose(true);

        /// <summary>
        /// This is empty here, so disposing frees nothing; Mono.Android's Dispose releases the
        /// object's JNI reference to its Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence
    {
        int Length();
        char CharAt(int index);
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value) => _value = value ?? string.Empty;

        public int Length() => _value.Length;
        public char CharAt(int index) => _value[index];
        public override string ToString() => _value;
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value) => Value = value;

        public bool Value { get; }
        public override string ToString() => Value ? "true" : "false";
    }

    public sealed class Class : Object
    {
        private Class(Type type) => Type = type;

        /// <summary>The .NET type it stands for (stand-in only).</summary>
        public Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }

    public sealed class JavaSystem : Object
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null, System.Exception inner = null) : base(message, inner) { }

        /// <summary>Wraps a .NET exception, as Xamarin's JavaProxyThrowable does.</summary>
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.GetType().FullName + ": " + e.Message, e);
    }

    public class Exception : Throwable
    {
        public Exception(string message = null) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message = null) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor() { }
    }

    public class File : Java.Lang.Object
    {
        /// <summary>
        /// Path.GetFullPath throws on an empty path and folds ".." segments, unlike java.io.File,
        /// which accepts an empty path and keeps ".." in its absolute path.
        /// </summary>
        public File(string pathname) => AbsolutePath = System.IO.Path.GetFullPath(pathname);

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public File(File parent, string child) : this(parent.AbsolutePath, child) { }

        public string AbsolutePath { get; }
        public bool IsDirectory => Directory.Exists(AbsolutePath);
        public bool Exists() => IsDirectory || System.IO.File.Exists(AbsolutePath);
        /// <summary>
        /// Entries come back sorted by path in this stub, while java.io.File.listFiles promises no
        /// order.
        /// </summary>
        public File[] ListFiles() => IsDirectory ? Directory.GetFileSystemEntries(AbsolutePath).OrderBy(p => p).Select(p => new File(p)).ToArray() : null;
        public override string ToString() => AbsolutePath;

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath)))
            {
                return false;
            }

            Directory.CreateDirectory(AbsolutePath);
            return true;
        }

        /// <summary>Deletes a file or an empty folder.</summary>
        public bool Delete()
        {
            if (System.IO.File.Exists(AbsolutePath))
            {
                System.IO.File.Delete(AbsolutePath);
                return true;
            }

            var empty = IsDirectory && !Directory.EnumerateFileSystemEntries(AbsolutePath).Any();

            if (empty)
            {
                Directory.Delete(AbsolutePath);
            }

            return empty;
        }
    }
}

namespace Java.Net
{
    public class SocketException : Java.IO.IOException
    {
        public SocketException(string message) : base(message) { }
    }

    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date(long date) => Time = date;

        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long Time { get; }
    }

    public sealed class Locale : Java.Lang.Object
    {
        internal CultureInfo Culture { get; private set; }
        public static Locale Default { get; set; } = new Locale { Culture = CultureInfo.CurrentCulture };
        /// <summary>
        /// This stub uses the invariant culture for Us rather than a US English one.
        /// </summary>
        public static Locale Us { get; } = new Locale { Culture = CultureInfo.InvariantCulture };
    }

    public class TimeZone : Java.Lang.Object
    {
        internal TimeZoneInfo Info { get; private set; }
        public static TimeZone Default { get; set; } = new TimeZone { Info = TimeZoneInfo.Local };
    }

    public class Calendar : Java.Lang.Object
    {
        public static Calendar Instance => new Calendar { Time = new Date(Java.Lang.JavaSystem.CurrentTimeMillis()) };
        public Date Time { get; set; }
    }
}

namespace Java.Util.Regex
{
    public sealed class Pattern : Java.Lang.Object
    {
        private readonly string _regex;

        private Pattern(string regex) => _regex = regex;

        /// <summary>
        /// Nothing is checked here, so a bad expression fails only when Matches runs, with a .NET
        /// exception; Java's Pattern.compile throws PatternSyntaxException at once.
        /// </summary>
        public static Pattern Compile(string regex) => new Pattern(regex);
        public Matcher Matcher(string input) => new Matcher(_regex, input);
    }

    public sealed class Matcher : Java.Lang.Object
    {
        private readonly string _regex, _input;

        internal Matcher(string regex, string input) => (_regex, _input) = (regex, input ?? string.Empty);

        /// <summary>True when the whole input matches, as java.util.regex.Matcher.matches().</summary>
        public bool Matches() => System.Text.RegularExpressions.Regex.IsMatch(_input, @"\A(?:" + _regex + @")\z");
    }
}

namespace Java.Text
{
    public abstract class DateFormat : Java.Lang.Object
    {
        public virtual Java.Util.TimeZone TimeZone { get; set; } = Java.Util.TimeZone.Default;
        public abstract string Format(Java.Util.Date date);
    }

    /// <summary>Handles the pattern letters y, M, d, H, m, s and quoted text, which read the same in .NET.</summary>
    public class SimpleDateFormat : DateFormat
    {
        private readonly string _pattern;
        private readonly Java.Util.Locale _locale;

        public SimpleDateFormat(string pattern) : this(pattern, Java.Util.Locale.Default) { }

        public SimpleDateFormat(string pattern, Java.Util.Locale locale) => (_pattern, _locale) = (pattern, locale);

        public override string Format(Java.Util.Date date) =>
            TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(date.Time), TimeZone.Info).ToString(_pattern.Replace(":", "\\:").Replace("/", "\\/"), _locale.Culture);
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        /// <summary>
        /// This is a plain .NET cast, so a wrong type gives null, whereas Xamarin's JavaCast checks
        /// the Java type and throws InvalidCastException.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => instance as T;
    }
}
