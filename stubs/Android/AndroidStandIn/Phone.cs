// The stand-in's one face to the phone program (stubs/AndroidHost): it sets the device up, drives the app and
// reads what the app did. The app itself never calls it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Firebase.Messaging;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;
using Element = Xamarin.Forms.Element;
using Page = Xamarin.Forms.Page;

namespace AndroidStandIn
{
    public static class Phone
    {
        private static readonly List<Activity> ActivityList = new List<Activity>();
        private static readonly List<StartedActivity> StartedList = new List<StartedActivity>();
        private static Context _applicationContext;
        private const int DefaultSdkInt = 34;
        private static readonly string[] DefaultInstalledApps = { "com.instagram.android", "com.facebook.katana" };
        private static int _sdkInt = DefaultSdkInt;
        private static int _requestsInFlight;

        internal static readonly List<PostedNotification> NotificationList = new List<PostedNotification>();
        internal static readonly List<string> ToastList = new List<string>();
        internal static readonly List<Dialog> DialogList = new List<Dialog>();
        internal static readonly List<ShortcutInfo> ShortcutList = new List<ShortcutInfo>();
        internal static readonly List<(string Name, Bundle Parameters)> AnalyticsList = new List<(string, Bundle)>();

        // ----- The device, set up before the app starts -----

        /// <summary>Holds files/, cache/, external/ (external storage) and content/ (content://authority/path files).</summary>
        public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "GardaRia", "device");

        /// <summary>The app's assets: the Assets/ folder built beside the program, unless set.</summary>
        public static string AssetsDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        public static string PackageName { get; set; } = "com.gardaria";
        public static string AppVersionName { get; set; } = "1.0";
        public static long AppVersionCode { get; set; } = 1;

        /// <summary>The API level (34); setting it also sets DeviceInfoImplementation.VersionString.</summary>
        public static int SdkInt
        {
            get => _sdkInt;
            set
            {
                _sdkInt = value;
                DeviceInfoImplementation.VersionString = AndroidRelease;
            }
        }

        public static float Density { get; set; } = 2.625f;

        /// <summary>Package names of the other apps the phone has.</summary>
        public static ISet<string> InstalledApps { get; } = new HashSet<string>(DefaultInstalledApps);

        /// <summary>Android permissions the user refuses; all others are granted.</summary>
        public static ISet<string> DeniedPermissions { get; } = new HashSet<string>();

        public static bool NetworkConnected { get; set; } = true;

        /// <summary>How long each HTTP request of the app waits for the network (none by default).</summary>
        public static TimeSpan NetworkDelay { get; set; }

        public static int PlayServicesStatus { get; set; }

        public static string ExternalStorageState { get; set; } = Android.OS.Environment.MediaMounted;

        public static string PushToken { get; set; } = NewPushToken();

        /// <summary>The token Facebook login answers with; without one it answers "cancelled".</summary>
        public static string FacebookToken { get; set; }

        public static IList<SkuDetails> BillingProducts { get; } = new List<SkuDetails>();

        /// <summary>The purchases the user owns; a successful purchase flow adds to them.</summary>
        public static IList<Purchase> BillingOwnedPurchases { get; } = new List<Purchase>();

        /// <summary>The purchase the next purchase flow returns; without one the user cancels.</summary>
        public static Purchase BillingNextPurchase { get; set; }

        /// <summary>False: Play Billing cannot be set up (e.g. a device whose account may not pay).</summary>
        public static bool BillingAvailable { get; set; } = true;

        /// <summary>String resource values by name; a string resource not here reads as its name.</summary>
        public static IDictionary<string, string> StringResources { get; } = new Dictionary<string, string>();

        // ----- The main thread: the thread that first drives the phone -----

        /// <summary>Makes the calling thread the main thread from now on (e.g. a test's own thread).</summary>
        public static void AttachMainThread() => MainThread.Attach(true);

        /// <summary>Runs what is due on the main thread; an exception there ends the run with it.</summary>
        public static int RunPending() => MainThread.RunPending();

        /// <summary>Pumps the main thread until <paramref name="done"/> holds or time is up.</summary>
        public static bool RunUntil(Func<bool> done, TimeSpan timeout) => MainThread.RunUntil(done, timeout);

        // ----- The application and its activities -----

        public static Context ApplicationContext => _applicationContext ?? (_applicationContext = new Application());

        public static Activity CurrentActivity { get; private set; }

        public static IReadOnlyList<Activity> Activities => Locked(ActivityList, l => l.ToList());

        public static void StartApplication(Application application)
        {
            MainThread.Attach();
            _applicationContext = application;
            application.OnCreate();
        }

        public static T Launch<T>(Intent intent = null) where T : Activity, new() => (T)Launch(new T(), intent);

        /// <summary>Sets the intent (a launcher intent by default), then OnCreate, OnStart, OnResume.</summary>
        public static Activity Launch(Activity activity, Intent intent = null)
        {
            MainThread.Attach();
            Locked(ActivityList, l => l.Add(activity));
            CurrentActivity = activity;
            activity.Intent = intent ?? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetClass(activity, activity.GetType());
            activity.OnCreate(null);
            Resume(activity);
            return activity;
        }

        /// <summary>To the background: OnPause, OnStop.</summary>
        public static void Pause(Activity activity)
        {
            MainThread.Attach();

            if (activity.Resumed)
            {
                activity.Resumed = false;
                activity.OnPause();
            }

            if (activity.Started)
            {
                activity.Started = false;
                activity.OnStop();
            }
        }

        /// <summary>To the front: OnRestart and OnStart if stopped, then OnResume.</summary>
        public static void Resume(Activity activity)
        {
            MainThread.Attach();

            if (!activity.Started)
            {
                if (activity.StartedOnce)
                {
                    activity.OnRestart();
                }

                activity.Started = activity.StartedOnce = true;
                activity.OnStart();
            }

            if (!activity.Resumed)
            {
                CurrentActivity = activity;
                activity.Resumed = true;
                activity.OnResume();
            }
        }

        /// <summary>As Android: OnPause (or OnRestart, OnStart), OnNewIntent, OnResume; the Intent property is kept.</summary>
        public static void NewIntent(Activity activity, Intent intent)
        {
            MainThread.Attach();

            if (activity.Resumed)
            {
                activity.Resumed = false;
                activity.OnPause();
            }

            if (!activity.Started)
            {
                activity.Started = true;
                activity.OnRestart();
                activity.OnStart();
            }

            activity.OnNewIntent(intent);
            Resume(activity);
        }

        public static void Destroy(Activity activity)
        {
            Pause(activity);

            if (!activity.IsDestroyed)
            {
                activity.IsDestroyed = true;
                activity.OnDestroy();
            }

            Locked(ActivityList, l => l.Remove(activity));
            CurrentActivity = CurrentActivity == activity ? Activities.LastOrDefault() : CurrentActivity;
        }

        /// <summary>To the running activity of the intent's class (or <paramref name="activityType"/>) through
        /// NewIntent, else to a new one through Launch.</summary>
        public static Activity Deliver(Intent intent, Type activityType = null)
        {
            var type = activityType ?? intent.ComponentType ?? throw new ArgumentException("The intent names no activity class: " + intent);
            var running = Activities.LastOrDefault(a => a.GetType() == type);

            if (running == null)
            {
                return Launch((Activity)Activator.CreateInstance(type), intent);
            }

            NewIntent(running, intent);
            return running;
        }

        /// <summary>The back key: to the open dialog, else the open popup, else the current activity.</summary>
        public static void Back()
        {
            MainThread.Attach();

            if (OpenDialog != null)
            {
                OpenDialog.PressBack();
            }
            else if (OpenPopup != null)
            {
                OpenPopup.Dismiss();
            }
            else
            {
                CurrentActivity?.OnBackPressed();
            }
        }

        // ----- What the app did -----

        /// <summary>Every intent the app started; none was carried out.</summary>
        public static IReadOnlyList<StartedActivity> StartedActivities => Locked(StartedList, l => l.ToList());

        public static IReadOnlyList<PostedNotification> Notifications => Locked(NotificationList, l => l.ToList());
        public static IReadOnlyList<string> Toasts => Locked(ToastList, l => l.ToList());

        public static IReadOnlyList<ShortcutInfo> Shortcuts => ShortcutList.ToList();

        public static string ClipboardText { get; set; }

        /// <summary>The count on the app's launcher icon (ShortcutBadger); 0 shows none.</summary>
        public static int BadgeCount { get; internal set; }

        /// <summary>The app's HTTP requests (ModernHttpClient) sent and not yet answered, each until a moment after its
        /// whole answer has come; a NetworkDelay is not counted.</summary>
        public static int RequestsInFlight => _requestsInFlight;

        public static IReadOnlyList<(string Name, Bundle Parameters)> AnalyticsEvents => Locked(AnalyticsList, l => l.ToList());

        public static bool? CrashlyticsCollectionEnabled { get; internal set; }

        /// <summary>Back to a new phone with the default settings: no activities, queued work, records, notifications,
        /// dialogs, shortcuts, cookies, files' MediaStore rows or purchases. Xamarin.Forms' own state stays.</summary>
        public static void Reset()
        {
            ClearRecords();
            MainThread.Clear();
            Locked(ActivityList, l => l.Clear());
            Locked(NotificationList, l => l.Clear());
            _applicationContext = null;
            CurrentActivity = null;
            OpenPopup = null;
            ClipboardText = null;
            BadgeCount = 0;
            FacebookToken = null;
            CrashlyticsCollectionEnabled = null;
            SdkInt = DefaultSdkInt;
            NetworkConnected = true;
            NetworkDelay = TimeSpan.Zero;
            PlayServicesStatus = 0;
            ExternalStorageState = Android.OS.Environment.MediaMounted;
            PushToken = NewPushToken();
            InstalledApps.Clear();
            InstalledApps.UnionWith(DefaultInstalledApps);
            DeniedPermissions.Clear();
            BillingProducts.Clear();
            BillingOwnedPurchases.Clear();
            BillingNextPurchase = null;
            BillingAvailable = true;
            StringResources.Clear();
            DialogList.Clear();
            ShortcutList.Clear();
            Android.Webkit.CookieManager.Instance.RemoveAllCookies(null);
            MediaTable.Clear();
            PendingIntent.CancelAll();
            Locked(ContentResolver.SharedFiles, f => f.Clear());
        }

        /// <summary>Forgets the started activities, toasts, analytics events and Crashlytics lines.</summary>
        public static void ClearRecords()
        {
            Locked(StartedList, l => l.Clear());
            Locked(ToastList, l => l.Clear());
            Locked(AnalyticsList, l => l.Clear());
        }

        // ----- Dialogs and popups -----

        public static Dialog OpenDialog => DialogList.LastOrDefault();

        public static string OpenDialogTitle => OpenDialog?.TitleText;
        public static string OpenDialogMessage => OpenDialog?.MessageText;

        /// <summary>Left to right, as Android lays them out: neutral, negative, positive.</summary>
        public static IReadOnlyList<string> OpenDialogButtons => OpenDialog?.Buttons.OrderBy(b => b.Which).Select(b => b.Text).ToList() ?? new List<string>();

        /// <summary>Presses the button with that text (case ignored); false when there is none.</summary>
        public static bool PressDialogButton(string text)
        {
            MainThread.Attach();
            var button = OpenDialog?.Buttons.FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (button?.Text == null)
            {
                return false;
            }

            OpenDialog.Press(button.Value.Which);
            return true;
        }

        public static AndroidX.AppCompat.Widget.ListPopupWindow OpenPopup { get; internal set; }

        public static IReadOnlyList<string> PopupItems => Enumerable.Range(0, OpenPopup?.Adapter?.Count ?? 0).Select(i => TextOf(OpenPopup.Adapter.GetView(i, null, null))).ToList();

        public static void PressPopupItem(int position)
        {
            MainThread.Attach();
            OpenPopup.ItemClickListener?.OnItemClick(null, OpenPopup.Adapter.GetView(position, null, null), position, OpenPopup.Adapter.GetItemId(position));
        }

        // ----- Forms pages and renderers -----

        /// <summary>From the root (top modal page or MainPage) down to the current page.</summary>
        public static IReadOnlyList<Page> ShownPages => (CurrentActivity as FormsAppCompatActivity)?.Platform?.ShownPages ?? new List<Page>();

        /// <summary>The renderer's Control, else the renderer.</summary>
        public static AView GetNativeView(Element element) => FormsPlatform.GetNativeView(element);

        public static bool Click(Element element)
        {
            MainThread.Attach();
            return GetNativeView(element)?.PerformClick() ?? false;
        }

        // ----- Web views -----

        public static string GetHtml(AWebView webView) => webView.Html;
        public static IReadOnlyList<string> GetScripts(AWebView webView) => Locked(webView.Scripts, l => l.ToList());
        public static bool IsLoading(AWebView webView) => webView.IsLoading;

        /// <summary>As a tap on a link: the WebViewClient may take it over; with <paramref name="form"/> the fields are
        /// posted. Returns whether the web view loads it.</summary>
        public static bool FollowLink(AWebView webView, string url, IDictionary<string, string> form = null)
        {
            MainThread.Attach();
            var body = form?.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? string.Empty));
            return webView.FollowLink(url, body == null ? null : System.Text.Encoding.UTF8.GetBytes(string.Join("&", body)));
        }

        // ----- Push messages and shared files -----

        /// <summary>As FCM does, on a worker thread.</summary>
        public static Task DeliverPush(FirebaseMessagingService service, RemoteMessage message) => Task.Run(() => service.OnMessageReceived(message));

        /// <summary>A content:// URI for the file, as another app shares one.</summary>
        public static Android.Net.Uri ShareFile(string path)
        {
            var uri = Android.Net.Uri.Parse("content://stand-in.sharing/" + Guid.NewGuid().ToString("N") + "/" + Uri.EscapeDataString(Path.GetFileName(path)));
            Locked(ContentResolver.SharedFiles, f => f[uri.ToString()] = Path.GetFullPath(path));
            return uri;
        }

        // ----- For the stand-in's own types -----

        internal static string AndroidRelease => new[] { "6.0", "7.0", "7.1", "8.0", "8.1", "9", "10", "11", "12", "12", "13", "14", "15" }[Math.Clamp(SdkInt, 23, 35) - 23];

        internal static string ExternalStorageDir => DeviceDir("external").AbsolutePath;

        internal static Java.IO.File DeviceDir(string path) => new Java.IO.File(Directory.CreateDirectory(Path.Combine(DataDir, path)).FullName);

        internal static string NewPushToken() => "stand-in-fcm-" + Guid.NewGuid().ToString("N");

        internal static bool IsInstalled(string packageName) => packageName == PackageName || InstalledApps.Contains(packageName);

        internal static bool IsDenied(string permission) => DeniedPermissions.Contains(permission) && (SdkInt >= 33 || permission != Android.Manifest.Permission.PostNotifications);

        internal static void CountRequest(int change) => System.Threading.Interlocked.Add(ref _requestsInFlight, change);

        /// <summary>An intent for a package the phone lacks throws, as on Android.</summary>
        internal static void RecordStart(Context from, Intent intent, int? requestCode)
        {
            if (intent.Package != null && !IsInstalled(intent.Package))
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }

            Locked(StartedList, l => l.Add(new StartedActivity(intent, requestCode, from)));
        }

        private static string TextOf(AView view) =>
            view is Android.Widget.TextView text ? text.Text
            : view is Android.Views.ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => TextOf(group.GetChildAt(i))).FirstOrDefault(t => t != null) : null;

        private static T Locked<TList, T>(TList list, Func<TList, T> read)
        {
            lock (list)
            {
                return read(list);
            }
        }

        private static void Locked<TList>(TList list, Action<TList> change) => Locked(list, l =>
        {
            change(l);
            return 0;
        });
    }

    internal static class Fluent
    {
        /// <summary>Changes the target and returns it, for the builders' chained calls.</summary>
        public static T With<T>(this T target, Action<T> change)
        {
            change(target);
            return target;
        }
    }

    /// <summary>An intent the app started.</summary>
    public sealed class StartedActivity
    {
        internal StartedActivity(Intent intent, int? requestCode, Context from) => (Intent, RequestCode, From) = (intent, requestCode, from);

        public Intent Intent { get; }

        public int? RequestCode { get; }

        public Context From { get; }

        /// <summary>The intent a chooser wraps, else the intent itself.</summary>
        public Intent Target => Intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? Intent;

        public override string ToString() => (RequestCode == null ? string.Empty : "for result " + RequestCode + ": ") + Intent;
    }
}
