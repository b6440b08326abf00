// Stands in for Mono.Android's Android.Net: Uri parses as android.net.Uri does (scheme, authority, path, query,
// fragment, and opaque URIs such as mailto:), and the connectivity manager reports the phone's network.
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidStandIn;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, OS.IParcelable
    {
        public abstract string Scheme { get; }
        public abstract string SchemeSpecificPart { get; }
        public abstract string Authority { get; }
        public abstract string Path { get; }
        public abstract string Query { get; }
        public abstract IList<string> PathSegments { get; }
        public abstract string LastPathSegment { get; }
        public string Host => Authority == null ? null : System.Text.RegularExpressions.Regex.Replace(Authority.Substring(Authority.LastIndexOf('@') + 1), @":\d*$", string.Empty);

        /// <summary>
        /// A null string throws ArgumentNullException here. Android throws NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public static Uri FromFile(Java.IO.File file) => Parse("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));

        public static Uri WithAppendedPath(Uri baseUri, string pathSegment)
        {
            var text = baseUri.ToString();
            var cut = text.IndexOfAny(new[] { '?', '#' });
            cut = cut < 0 ? text.Length : cut;
            return Parse(text.Substring(0, cut).TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment) + text.Substring(cut));
        }

        public override bool Equals(object obj) => obj is Uri other && other.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        private sealed class StringUri : Uri
        {
            private readonly string _text, _scheme, _ssp, _authority, _path, _query;

            public StringUri(string text)
            {
                _text = text;
                var colon = text.IndexOf(':');
                var delimiter = text.IndexOfAny(new[] { '/', '?', '#' });
                _scheme = colon > 0 && (delimiter < 0 || colon < delimiter) ? text.Substring(0, colon) : null;
                _ssp = (_scheme == null ? text : text.Substring(colon + 1)).Split('#')[0];

                if (_scheme != null && !_ssp.StartsWith("/"))
                {
                    return;
                }

                var question = _ssp.IndexOf('?');
                _query = question < 0 ? null : _ssp.Substring(question + 1);
                _path = question < 0 ? _ssp : _ssp.Substring(0, question);

                if (_path.StartsWith("//"))
                {
                    var slash = _path.IndexOf('/', 2);
                    _authority = slash < 0 ? _path.Substring(2) : _path.Substring(2, slash - 2);
                    _path = slash < 0 ? string.Empty : _path.Substring(slash);
                }
            }

            public override string Scheme => _scheme;
            public override string SchemeSpecificPart => Decode(_ssp);
            public override string Authority => Decode(_authority);
            public override string Path => Decode(_path);
            public override string Query => Decode(_query);
            public override IList<string> PathSegments => (_path ?? string.Empty).Split('/').Where(s => s.Length > 0).Select(Decode).ToList();
            public override string LastPathSegment => PathSegments.LastOrDefault();
            public override string ToString() => _text;

            private static string Decode(string s) => s == null ? null : System.Uri.UnescapeDataString(s);
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        internal static readonly ConnectivityManager Instance = new ConnectivityManager();

        /// <summary>
        /// The context is ignored and every caller gets the same shared instance.
        /// </summary>
        public static ConnectivityManager FromContext(Content.Context context) => Instance;

        /// <summary>Null while the phone has no network, as on Android.</summary>
        public virtual NetworkInfo ActiveNetworkInfo => Phone.NetworkConnected ? new NetworkInfo() : null;
    }
}
