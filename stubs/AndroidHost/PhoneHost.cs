// The phone program's engine: plays Android and the device for the app, and no more. It creates the app's
// MainApplication and calls OnCreate (the composition root), starts MainActivity with a launcher intent, runs the
// main-thread queue, carries out the user's commands and prints the shown page as text. Program.cs reads the
// commands from standard input; tests use this class directly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.Runtime;
using AndroidStandIn;
using Firebase.Messaging;
using GardaRia.Droid;
using GardaRia.Droid.Adapters.Firebase.Messaging;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using AWebView = Android.Webkit.WebView;

namespace AndroidHost
{
    public sealed class PhoneHost : IDisposable
    {
        /// <summary>
        /// How long the app must have been idle before a command counts as done.
        /// </summary>
        private static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(400);

        private readonly ScreenPrinter _printer = new ScreenPrinter();
        private readonly TextWriter _console = Console.Out;
        private readonly StreamWriter _logcat;
        private MainActivity _activity;

        /// <param name="dataDir">The device's storage; what the app keeps (preferences, files) stays there.</param>
        /// <param name="assetsDir">Where the app's assets are read from; null for the ones built with it.</param>
        public PhoneHost(string dataDir, string assetsDir = null)
        {
            Phone.Reset();
            Phone.AttachMainThread();
            Phone.DataDir = dataDir;
            Phone.AssetsDir = assetsDir ?? Path.Combine(AppContext.BaseDirectory, "Assets");
            PreferencesImplementation.FilePath = Path.Combine(dataDir, "shared_prefs", "preferences.json");

            // What the app writes to the console goes to the device log, as on Android.
            Directory.CreateDirectory(dataDir);
            _logcat = new StreamWriter(LogcatPath, true) { AutoFlush = true };
            Console.SetOut(TextWriter.Synchronized(_logcat));
        }

        /// <summary>
        /// The device log: what the app wrote to the console.
        /// </summary>
        public string LogcatPath => Path.Combine(Phone.DataDir, "logcat.txt");

        /// <summary>
        /// The page on top, as the user sees it.
        /// </summary>
        public Page ShownPage => Phone.ShownPages.LastOrDefault();

        /// <summary>
        /// As Android does when the user opens the app: the application first, then the launcher activity.
        /// </summary>
        public string Start(Intent intent = null)
        {
            // A new process, whose logging has no targets until the application sets them up.
            MetroLog.LogManagerFactory.DefaultConfiguration.RemoveAllTargets();
            Phone.StartApplication(new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
            _activity = Phone.Launch<MainActivity>(intent);
            return Settle();
        }

        /// <summary>
        /// Closes the app and opens it again, with an intent carrying the extras "NAME=VALUE ..." if any are given;
        /// the device keeps what the app stored.
        /// </summary>
        private string Restart(string extras = "")
        {
            Phone.Destroy(_activity);
            Phone.RunPending();
            return Start(extras == "" ? null : ExtrasIntent(extras));
        }

        /// <summary>
        /// Runs one command (see README.md) and returns the screen after it.
        /// </summary>
        public string Execute(string line)
        {
            var (verb, rest) = Split(line);

            switch (verb)
            {
                case "":
                case "show":
                    break;
                case "tap" when Phone.OpenPopup != null:
                    var position = Phone.PopupItems.ToList().FindIndex(i => Matches(i, rest));
                    Require(position >= 0, "no menu item \"" + rest + "\"");
                    Phone.PressPopupItem(position);
                    break;
                case "tap":
                    Require(_printer.Tap(ShownPage, rest), "nothing to tap called \"" + rest + "\"");
                    break;
                case "menu":
                    var popup = ScreenPrinter.Descendants(ShownPage).OfType<GardaRia.Screens.Shared.PopupImage>().ElementAtOrDefault(int.Parse(rest) - 1);
                    Require(popup != null && Phone.Click(popup), "no menu " + rest);
                    break;
                case "type":
                    var (field, text) = SplitPair(rest, '=');
                    Require(_printer.Type(ShownPage, field, text), "no entry called \"" + field + "\"");
                    break;
                case "swipe":
                    var (number, action) = Split(rest);
                    var swipeView = ScreenPrinter.Descendants(ShownPage).OfType<SwipeView>().ElementAtOrDefault(int.Parse(number) - 1);
                    var swipeItem = swipeView?.LeftItems.Concat(swipeView.RightItems).OfType<SwipeItemView>().FirstOrDefault(i => ScreenPrinter.Texts(i)
                        .Any(t => Regex.Replace(t, "\\s+", " ").IndexOf(action, StringComparison.OrdinalIgnoreCase) >= 0));
                    Require(swipeItem != null, "no swipe action \"" + action + "\" on item " + number);
                    swipeItem.OnInvoked();
                    break;
                case "pick":
                    var (picker, item) = SplitPair(rest, '=');
                    Require(_printer.Pick(ShownPage, picker, item), "no picker \"" + picker + "\" with \"" + item + "\"");
                    break;
                case "refresh":
                    Require(_printer.Refresh(ShownPage), "nothing to refresh");
                    break;
                case "back":
                    Phone.Back();
                    break;
                case "press":
                    Require(Phone.PressDialogButton(rest), "no dialog button \"" + rest + "\"");
                    break;
                case "link":
                    FollowLink(rest, null);
                    break;
                case "submit":
                    FollowLink(null, rest);
                    break;
                case "share":
                    Phone.Deliver(SharedIntent(rest), typeof(MainActivity));
                    break;
                case "shortcut":
                    var shortcut = Phone.Shortcuts.FirstOrDefault(s => Matches(s.ShortLabel, rest) || Matches(s.Id, rest));
                    Require(shortcut != null, "no home-screen shortcut \"" + rest + "\"");
                    Phone.Deliver(new Intent(shortcut.Intent), typeof(MainActivity));
                    break;
                case "open":
                    Phone.Deliver(ExtrasIntent(rest), typeof(MainActivity));
                    break;
                case "push":
                    Phone.DeliverPush(new AppFirebaseMessagingService(), new RemoteMessage(Pairs(rest))).Wait();
                    break;
                case "notification":
                    var notification = Phone.Notifications.LastOrDefault(n => rest == "" || Matches(n.Title, rest) || Matches(n.Text, rest));
                    Require(notification != null, "no notification \"" + rest + "\"");
                    notification.Notification.ContentIntent.Send();
                    break;
                case "pause":
                    Phone.Pause(_activity);
                    break;
                case "resume":
                    Phone.Resume(_activity);
                    break;
                case "restart":
                    return Restart(rest);
                case "wait":
                    return Settle(TimeSpan.FromSeconds(double.Parse(rest)));
                case "device":
                    SetDevice(rest);
                    break;
                default:
                    throw new HostException("unknown command \"" + verb + "\"");
            }

            return Settle();
        }

        /// <summary>
        /// Sets one answer of the device: "facebook-token T", "deny PERMISSION", "allow PERMISSION",
        /// "without-app PACKAGE", "with-app PACKAGE", "sdk N", "product ID PRICE" (Google Play sells that
        /// monthly subscription), "billing off" / "billing on" or "network-delay MS" (each request waits that long).
        /// </summary>
        public void SetDevice(string setting)
        {
            var (name, value) = Split(setting);

            switch (name)
            {
                case "facebook-token": Phone.FacebookToken = value == "" ? null : value; break;
                case "deny": Phone.DeniedPermissions.Add(value); break;
                case "allow": Phone.DeniedPermissions.Remove(value); break;
                case "without-app": Phone.InstalledApps.Remove(value); break;
                case "with-app": Phone.InstalledApps.Add(value); break;
                case "product":
                    var product = value.Split(' ', 2);
                    Phone.BillingProducts.Add(new SkuDetails(JsonSerializer.Serialize(new { productId = product[0], type = "subs", price = product.ElementAtOrDefault(1), subscriptionPeriod = "P1M" })));
                    break;
                case "billing": Phone.BillingAvailable = value != "off"; break;
                case "sdk": Phone.SdkInt = int.Parse(value); break;
                case "network-delay": Phone.NetworkDelay = TimeSpan.FromMilliseconds(int.Parse(value)); break;
                default: throw new HostException("unknown device setting \"" + name + "\"");
            }
        }

        /// <summary>
        /// Pumps the main thread until the app has been idle for a moment (no web page loading, no HTTP request
        /// waiting for its answer, no background work waiting to start), then prints the screen; what the app
        /// started, toasted or notified since the last command is printed once.
        /// </summary>
        private string Settle(TimeSpan? atLeast = null)
        {
            var start = DateTime.UtcNow;
            var quietSince = start;

            while (DateTime.UtcNow - start < TimeSpan.FromSeconds(30))
            {
                var busy = Phone.RunPending() > 0 || WebViews().Any(Phone.IsLoading) || Phone.RequestsInFlight > 0 || ThreadPool.PendingWorkItemCount > 0;

                if (busy)
                {
                    quietSince = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - quietSince > QuietTime && DateTime.UtcNow - start > (atLeast ?? TimeSpan.Zero))
                {
                    break;
                }

                Thread.Sleep(10);
            }

            return _printer.Print(Phone.ShownPages, WebViews().FirstOrDefault());
        }

        public void Dispose()
        {
            if (_activity != null && !_activity.IsDestroyed)
            {
                Phone.Destroy(_activity);
            }

            // Requests the app still waits on are answered here, so none reaches the next phone's logs.
            Phone.RunUntil(() => Phone.RequestsInFlight == 0, TimeSpan.FromSeconds(10));
            Phone.RunPending();
            Console.SetOut(_console);
            _logcat.Dispose();
        }

        /// <summary>
        /// The native web views behind the shown page's ExtendedWebViews.
        /// </summary>
        private IEnumerable<AWebView> WebViews() =>
            ScreenPrinter.Descendants(ShownPage).Select(e => Phone.GetNativeView(e) as AWebView).Where(w => w != null);

        private void FollowLink(string link, string form)
        {
            var webView = WebViews().FirstOrDefault() ?? throw new HostException("no web page is shown");
            var html = Phone.GetHtml(webView) ?? string.Empty;
            string url;

            if (form == null)
            {
                url = ScreenPrinter.Links(html).Where(l => Matches(l.Text, link) || l.Href == link).Select(l => l.Href).FirstOrDefault() ?? link;
            }
            else
            {
                var action = Regex.Match(html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                var query = string.Join("&", Pairs(form).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
                url = WebUtility.HtmlDecode(action.Success ? action.Groups[1].Value : string.Empty) + "?" + query;
            }

            Phone.FollowLink(webView, new Uri(new Uri(webView.Url), url).AbsoluteUri);
        }

        /// <summary>
        /// "text WORDS", "url URL", "image PATH" or "video PATH", as another app's share sheet sends them.
        /// </summary>
        private static Intent SharedIntent(string what)
        {
            var (kind, value) = Split(what);
            var intent = new Intent(Intent.ActionSend).AddCategory(Intent.CategoryDefault);

            switch (kind)
            {
                case "text":
                case "url":
                    return intent.SetType("text/plain").PutExtra(Intent.ExtraText, value);
                case "image":
                case "video":
                    var extension = Path.GetExtension(value).TrimStart('.').ToLowerInvariant();
                    var type = kind == "video" ? (extension == "mov" ? "video/quicktime" : "video/mp4") : "image/" + (extension == "jpg" ? "jpeg" : extension);
                    return intent.SetType(type).PutExtra(Intent.ExtraStream, Phone.ShareFile(value));
                default:
                    throw new HostException("share text, url, image or video");
            }
        }

        /// <summary>
        /// An intent to MainActivity carrying the extras "NAME=VALUE ...".
        /// </summary>
        private static Intent ExtrasIntent(string pairs)
        {
            var intent = new Intent(Phone.ApplicationContext, typeof(MainActivity));

            foreach (var pair in Pairs(pairs))
            {
                intent.PutExtra(pair.Key, pair.Value);
            }

            return intent;
        }

        private static Dictionary<string, string> Pairs(string text) =>
            Regex.Matches(text, "(\\w+)=(\"[^\"]*\"|\\S*)").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));

        /// <summary>
        /// Case and line breaks aside, as the user reads the text.
        /// </summary>
        internal static bool Matches(string text, string wanted) =>
            text != null && string.Equals(Regex.Replace(text, "\\s+", " ").Trim(), wanted.Trim(), StringComparison.OrdinalIgnoreCase);

        private static (string, string) Split(string line)
        {
            var trimmed = (line ?? string.Empty).Trim();
            var space = trimmed.IndexOf(' ');
            return space < 0 ? (trimmed.ToLowerInvariant(), string.Empty) : (trimmed.Substring(0, space).ToLowerInvariant(), trimmed.Substring(space + 1).Trim());
        }

        private static (string, string) SplitPair(string text, char separator)
        {
            var index = text.IndexOf(separator);
            return index < 0 ? (text.Trim(), string.Empty) : (text.Substring(0, index).Trim(), text.Substring(index + 1).Trim());
        }

        private static void Require(bool done, string otherwise)
        {
            if (!done)
            {
                throw new HostException(otherwise);
            }
        }
    }

    /// <summary>
    /// A command the phone could not carry out; the program prints it and reads the next one.
    /// </summary>
    public class HostException : Exception
    {
        public HostException(string message)
            : base(message)
        {
        }
    }
}
