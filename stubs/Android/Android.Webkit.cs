// Stands in for Mono.Android's Android.Webkit: a WebView that fetches pages over HTTP with the CookieManager's
// cookies (storing Set-Cookie answers back), keeps the page's HTML, URL and title, fires the WebViewClient
// callbacks as Android does and records evaluated scripts; the CookieManager keeps cookies per domain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AndroidStandIn;
using AUri = Android.Net.Uri;

namespace Android.Webkit
{
    public enum ClientError
    {
        BadUrl = -12, FailedSslHandshake = -11, RedirectLoop = -9, Timeout = -8, Io = -7, Connect = -6, HostLookup = -2, Unknown = -1
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        AUri Url { get; }
        string Method { get; }
        bool IsForMainFrame { get; }
        bool IsRedirect { get; }
        bool HasGesture { get; }
    }

    public abstract class WebResourceError : Java.Lang.Object
    {
        public abstract ClientError ErrorCode { get; }
        public abstract Java.Lang.ICharSequence DescriptionFormatted { get; }
        public string Description => DescriptionFormatted?.ToString();
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        /// <summary>
        /// The encoding, headers and data stream are dropped in this stub; Android keeps them and
        /// returns them from its getters.
        /// </summary>
        public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, IDictionary<string, string> responseHeaders, System.IO.Stream data)
        {
            MimeType = mimeType;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        public string MimeType { get; }
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }

        /// <summary>
        /// Only stored; no script ever runs here, whatever the value, whereas Android runs page
        /// scripts when it is true.
        /// </summary>
        public virtual bool JavaScriptEnabled { get; set; }
        public virtual bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public virtual bool DomStorageEnabled { get; set; }
        public virtual bool SavePassword { get; set; }
        public virtual string UserAgentString { get; set; } = $"Mozilla/5.0 (Linux; Android {Phone.AndroidRelease}; GardaRia stand-in) AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";
        public virtual void SetAppCacheEnabled(bool flag) { }
        public virtual void SetSupportMultipleWindows(bool support) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
        public virtual void OnReceivedTitle(WebView view, string title) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        /// <summary>Falls through to the string overload, as Android's default does.</summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }

        /// <summary>Calls the older overload for main-frame requests, as Android's default does.</summary>
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            if (request.IsForMainFrame)
            {
                OnReceivedError(view, error.ErrorCode, error.Description, request.Url.ToString());
            }
        }
    }

    /// <summary>Pages are fetched with HttpClient on a worker thread, sending the cookies CookieManager holds for
    /// each URL and storing Set-Cookie answers; redirects are offered to ShouldOverrideUrlLoading. The client's
    /// callbacks (OnPageStarted, OnReceivedError / OnReceivedHttpError, OnPageFinished) run on the main thread.
    /// LoadUrl never asks ShouldOverrideUrlLoading; link navigations (Phone.FollowLink) do.</summary>
    public class WebView : Widget.AbsoluteLayout
    {
        private static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false, AutomaticDecompression = DecompressionMethods.All })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        private readonly List<(string Url, string Html)> _history = new List<(string, string)>();
        private int _index = -1;
        private WebViewClient _client = new WebViewClient();
        private WebChromeClient _chrome = new WebChromeClient();
        private CancellationTokenSource _loading;

        public WebView(Content.Context context) : base(context) { }

        public virtual WebSettings Settings { get; } = new WebSettings();
        public virtual string Url { get; private set; }
        public virtual string Title { get; private set; }
        internal string Html { get; private set; }
        internal List<string> Scripts { get; } = new List<string>();
        internal bool IsLoading => _loading != null;

        public virtual void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();
        public virtual void SetWebChromeClient(WebChromeClient client) => _chrome = client ?? new WebChromeClient();
        public virtual void LoadUrl(string url) => Navigate(url, HttpMethod.Get, null, true);
        public virtual void PostUrl(string url, byte[] postData) => Navigate(url, HttpMethod.Post, postData, true);
        public virtual bool CanGoBack() => _index > 0;
        public virtual bool CanGoForward() => _index < _history.Count - 1;

        /// <summary>Shows the HTML; the callbacks report the base URL (or about:blank).</summary>
        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            // The mimeType, encoding and historyUrl are ignored; Android records historyUrl as the
            // URL of the history entry.
            StopLoading();
            Push(baseUrl ?? "about:blank", data ?? string.Empty);
            Open(_history[_index]);
        }

        public virtual void StopLoading()
        {
            _loading?.Cancel();
            _loading = null;
        }

        public virtual void GoBack()
        {
            if (CanGoBack())
            {
                Open(_history[--_index]);
            }
        }

        public virtual void GoForward()
        {
            if (CanGoForward())
            {
                Open(_history[++_index]);
            }
        }

        /// <summary>Records the script (scripts are not run); the callback receives "null".</summary>
        public virtual void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            lock (Scripts)
            {
                // Scripts are recorded here but never run; Android runs them in the page and
                // passes their JSON result to the callback.
                Scripts.Add(script);
            }

            if (resultCallback != null)
            {
                MainThread.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String("null")));
            }
        }

        /// <summary>A tapped link: ShouldOverrideUrlLoading decides first (the request overload from API 24); a
        /// form (postData) is posted without asking, as on Android. Returns whether the page loads.</summary>
        internal bool FollowLink(string url, byte[] postData)
        {
            var absolute = Url != null && System.Uri.TryCreate(new System.Uri(Url), url, out var resolved) ? resolved.ToString() : url;

            if (postData != null)
            {
                PostUrl(absolute, postData);
                return true;
            }

            var request = new Request(absolute, "GET", false, true);

            if (Phone.SdkInt >= 24 ? _client.ShouldOverrideUrlLoading(this, request) : _client.ShouldOverrideUrlLoading(this, absolute))
            {
                return false;
            }

            LoadUrl(absolute);
            return true;
        }

        private void Open((string Url, string Html) entry)
        {
            if (entry.Html == null)
            {
                Navigate(entry.Url, HttpMethod.Get, null, false);
                return;
            }

            StopLoading();
            MainThread.Post(() => _client.OnPageStarted(this, entry.Url, null));
            MainThread.Post(() => Commit(entry.Url, entry.Html));
        }

        private void Push(string url, string html)
        {
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add((url, html));
            _index = _history.Count - 1;
        }

        private void Navigate(string url, HttpMethod method, byte[] body, bool push)
        {
            StopLoading();
            var loading = _loading = new CancellationTokenSource();

            if (push)
            {
                Push(url, null);
            }

            Finish(loading, () => _client.OnPageStarted(this, url, null), false);
            Task.Run(() => FetchAsync(url, method, body, loading));
        }

        private async Task FetchAsync(string url, HttpMethod method, byte[] body, CancellationTokenSource loading)
        {
            try
            {
                for (var hop = 0; ; hop++)
                {
                    using (var request = new HttpRequestMessage(method, url))
                    {
                        var cookie = CookieManager.Instance.GetCookie(url);

                        if (cookie != null)
                        {
                            request.Headers.TryAddWithoutValidation("Cookie", cookie);
                        }

                        request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);

                        if (body != null)
                        {
                            request.Content = new ByteArrayContent(body);
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                        }

                        using (var response = await Http.SendAsync(request, loading.Token))
                        {
                            foreach (var setCookie in response.Headers.TryGetValues("Set-Cookie", out var setCookies) ? setCookies : Enumerable.Empty<string>())
                            {
                                CookieManager.Instance.SetCookie(url, setCookie);
                            }

                            var status = (int)response.StatusCode;

                            if (status >= 300 && status < 400 && response.Headers.Location != null)
                            {
                                var next = new System.Uri(new System.Uri(url), response.Headers.Location).ToString();

                                if (hop >= 20)
                                {
                                    Fail(loading, url, ClientError.RedirectLoop, "net::ERR_TOO_MANY_REDIRECTS");
                                    return;
                                }

                                if (await OnMainThread(() => _client.ShouldOverrideUrlLoading(this, new Request(next, "GET", true, false))))
                                {
                                    Finish(loading, () => { });
                                    return;
                                }

                                (method, body) = status == 307 || status == 308 ? (method, body) : (HttpMethod.Get, null);
                                url = next;
                                Finish(loading, () => _client.OnPageStarted(this, next, null), false);
                                continue;
                            }

                            // Only the main document is read here, as a string; Android also loads
                            // the page's images, scripts and frames and runs those scripts.
                            var html = await response.Content.ReadAsStringAsync();
                            var mime = response.Content.Headers.ContentType?.MediaType;
                            var final = url;
                            Finish(loading, () =>
                            {
                                if (status >= 400)
                                {
                                    _client.OnReceivedHttpError(this, new Request(final, method.Method, false, false), new WebResourceResponse(mime, "utf-8", status, response.ReasonPhrase, null, null));
                                }

                                Commit(final, html);
                            });
                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (loading.IsCancellationRequested)
            {
            }
            catch (OperationCanceledException)
            {
                Fail(loading, url, ClientError.Timeout, "net::ERR_TIMED_OUT");
            }
            catch (HttpRequestException e)
            {
                var error = (e.InnerException as SocketException)?.SocketErrorCode;
                var code = error == SocketError.HostNotFound || error == SocketError.NoData ? ClientError.HostLookup : error != null ? ClientError.Connect : ClientError.Unknown;
                Fail(loading, url, code, "net::ERR_" + (code == ClientError.HostLookup ? "NAME_NOT_RESOLVED" : code == ClientError.Connect ? "CONNECTION_REFUSED" : "FAILED") + " (" + e.Message + ")");
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is UriFormatException || e is NotSupportedException)
            {
                Fail(loading, url, ClientError.BadUrl, "net::ERR_INVALID_URL (" + e.Message + ")");
            }
        }

        private void Fail(CancellationTokenSource loading, string url, ClientError code, string description) => Finish(loading, () =>
        {
            _client.OnReceivedError(this, new Request(url, "GET", false, false), new Error(code, description));
            Commit(url, "<html><head><title>Webpage not available</title></head><body>" + WebUtility.HtmlEncode(description) + "</body></html>");
        });

        /// <summary>Runs <paramref name="action"/> on the main thread unless the load was stopped or replaced.</summary>
        private void Finish(CancellationTokenSource loading, Action action, bool done = true) => MainThread.Post(() =>
        {
            if (!loading.IsCancellationRequested)
            {
                _loading = done ? null : _loading;
                action();
            }
        });

        private void Commit(string url, string html)
        {
            Url = url;
            Html = html;
            var title = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : url;
            _history[_index] = (url, _history[_index].Html);
            _chrome.OnReceivedTitle(this, Title);
            // Progress is only ever reported here as 100, when the page is committed; Android also
            // reports the intermediate steps while loading.
            _chrome.OnProgressChanged(this, 100);
            _client.OnPageFinished(this, url);
        }

        private static Task<T> OnMainThread<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainThread.Post(() => result.SetResult(func()));
            return result.Task;
        }

        private sealed class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Request(string url, string method, bool isRedirect, bool hasGesture)
            {
                Url = AUri.Parse(url);
                Method = method;
                IsRedirect = isRedirect;
                HasGesture = hasGesture;
            }

            public AUri Url { get; }
            public string Method { get; }
            public bool IsForMainFrame => true;
            public bool IsRedirect { get; }
            public bool HasGesture { get; }
        }

        private sealed class Error : WebResourceError
        {
            public Error(ClientError code, string description)
            {
                ErrorCode = code;
                DescriptionFormatted = new Java.Lang.String(description);
            }

            public override ClientError ErrorCode { get; }
            public override Java.Lang.ICharSequence DescriptionFormatted { get; }
        }
    }

    /// <summary>One cookie jar for the process. SetCookie takes "name=value; Domain=...; Path=...; Expires=...;
    /// Max-Age=...; Secure" for a URL (without a scheme it counts as http://). A Domain attribute (its port
    /// ignored) must cover the URL's host and widens the cookie to its subdomains; an empty one is ignored.</summary>
    public class CookieManager : Java.Lang.Object
    {
        private readonly List<Cookie> _cookies = new List<Cookie>();
        private bool _accept = true;

        private CookieManager() { }

        public static CookieManager Instance { get; } = new CookieManager();

        public virtual void SetAcceptCookie(bool accept) => _accept = accept;
        /// <summary>
        /// Ignored in this stub; Android stores the setting for the given WebView and blocks
        /// third-party cookies when it is false.
        /// </summary>
        public virtual void SetAcceptThirdPartyCookies(WebView webview, bool accept) { }
        public virtual void SetCookie(string url, string value) => SetCookie(url, value, null);
        /// <summary>
        /// Does nothing because cookies only live in memory here; Android writes them to persistent
        /// storage.
        /// </summary>
        public virtual void Flush() { }
        public virtual void RemoveAllCookies(IValueCallback callback) => Remove(c => true, callback);

        public virtual void SetCookie(string url, string value, IValueCallback callback)
        {
            var stored = Store(url, value);

            if (callback != null)
            {
                MainThread.Post(() => callback.OnReceiveValue(new Java.Lang.Boolean(stored)));
            }
        }

        /// <summary>"a=b; c=d" for the cookies that apply to the URL, or null when none do.</summary>
        public virtual string GetCookie(string url)
        {
            if (!TryUri(url, out var uri))
            {
                return null;
            }

            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Expires <= DateTimeOffset.UtcNow);
                var host = uri.Host.ToLowerInvariant();
                var path = uri.AbsolutePath;
                var matching = _cookies
                    .Where(c => (host == c.Domain || !c.HostOnly && host.EndsWith("." + c.Domain)) && (!c.Secure || uri.Scheme == "https")
                        && (path == c.Path || path.StartsWith(c.Path) && (c.Path.EndsWith("/") || path[c.Path.Length] == '/')))
                    .OrderByDescending(c => c.Path.Length)
                    .Select(c => c.Name.Length == 0 ? c.Value : c.Name + "=" + c.Value)
                    .ToList();
                return matching.Count == 0 ? null : string.Join("; ", matching);
            }
        }

        private void Remove(Predicate<Cookie> which, IValueCallback callback)
        {
            int removed;

            lock (_cookies)
            {
                removed = _cookies.RemoveAll(which);
            }

            if (callback != null)
            {
                MainThread.Post(() => callback.OnReceiveValue(new Java.Lang.Boolean(removed > 0)));
            }
        }

        private bool Store(string url, string value)
        {
            if (!_accept || value == null || !TryUri(url, out var uri))
            {
                return false;
            }

            var parts = value.Split(';').Select(p => p.Trim()).ToList();
            var eq = parts[0].IndexOf('=');
            var slash = uri.AbsolutePath.LastIndexOf('/');
            var cookie = new Cookie
            {
                Name = eq < 0 ? string.Empty : parts[0].Substring(0, eq).Trim(),
                Value = parts[0].Substring(eq + 1).Trim(),
                Domain = uri.Host.ToLowerInvariant(),
                HostOnly = true,
                Path = slash > 0 ? uri.AbsolutePath.Substring(0, slash) : "/"
            };

            foreach (var attribute in parts.Skip(1))
            {
                var split = attribute.IndexOf('=');
                var name = (split < 0 ? attribute : attribute.Substring(0, split)).Trim().ToLowerInvariant();
                var argument = split < 0 ? string.Empty : attribute.Substring(split + 1).Trim();
                var domain = Regex.Replace(argument.TrimStart('.').ToLowerInvariant(), @":\d+$", string.Empty);

                if (name == "domain" && domain.Length > 0)
                {
                    if (cookie.Domain != domain && (!cookie.Domain.EndsWith("." + domain) || IPAddress.TryParse(cookie.Domain, out _)))
                    {
                        return false;
                    }

                    cookie.Domain = domain;
                    cookie.HostOnly = false;
                }
                else if (name == "path" && argument.StartsWith("/"))
                {
                    cookie.Path = argument;
                }
                else if (name == "secure")
                {
                    cookie.Secure = true;
                }
                else if (name == "max-age" && long.TryParse(argument, out var seconds))
                {
                    cookie.MaxAge = DateTimeOffset.UtcNow.AddSeconds(Math.Max(seconds, -1));
                }
                else if (name == "expires" && DateTimeOffset.TryParse(argument, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var expires))
                {
                    cookie.Expires = expires;
                }
            }

            cookie.Expires = cookie.MaxAge ?? cookie.Expires;

            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path && c.HostOnly == cookie.HostOnly);

                if (!(cookie.Expires <= DateTimeOffset.UtcNow))
                {
                    _cookies.Add(cookie);
                }
            }

            return true;
        }

        private static bool TryUri(string url, out System.Uri uri) =>
            System.Uri.TryCreate(url != null && url.Contains("://") ? url : "http://" + url, UriKind.Absolute, out uri) && uri.Host.Length > 0;

        /// <summary>
        /// Cookies live only in this process's memory, so every stored cookie is lost when the
        /// process ends, whereas Android keeps persistent cookies across restarts.
        /// </summary>
        private sealed class Cookie
        {
            public string Name, Value, Domain, Path;
            public bool HostOnly, Secure;
            public DateTimeOffset? Expires, MaxAge;
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these extensions are known here, and any other gives null; Android's table covers
        /// far more types.
        /// </summary>
        private static readonly string[] Types =
        {
            "jpg image/jpeg", "jpeg image/jpeg", "png image/png", "gif image/gif", "webp image/webp", "bmp image/bmp", "heic image/heic",
            "mp4 video/mp4", "m4v video/mp4", "mpeg video/mpeg", "mpg video/mpeg", "mov video/quicktime", "3gp video/3gpp", "webm video/webm",
            "mp3 audio/mpeg", "txt text/plain", "html text/html", "htm text/html", "json application/json", "pdf application/pdf"
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) => Types.FirstOrDefault(t => t.StartsWith(extension + " "))?.Split(' ')[1];
        public string GetExtensionFromMimeType(string mimeType) => Types.FirstOrDefault(t => t.EndsWith(" " + mimeType))?.Split(' ')[0];

        /// <summary>As Android: the extension of the URL's last path segment, or "" when the file name has
        /// characters Android does not accept.</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            var name = (url ?? string.Empty).Split('#')[0].Split('?')[0];
            name = name.Substring(name.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot >= 0 && Regex.IsMatch(name, @"^[a-zA-Z_0-9.\-()%]+$") ? name.Substring(dot + 1) : string.Empty;
        }
    }
}
