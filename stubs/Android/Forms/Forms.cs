// Stands in for the Android part of Xamarin.Forms 5.0.0.2662 (Xamarin.Forms.Platform.Android): Forms.Init installs
// what the real Xamarin.Forms core needs to run on .NET (platform services over the stand-in's main-thread queue,
// timers, a ticker for animations, device info, system resources, the renderer registrations), and
// FormsAppCompatActivity runs the application's lifecycle and shows its pages through FormsPlatform.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidStandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AContext = Android.Content.Context;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static AContext Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>Installs Device.PlatformServices, Device.Info, the system resources and the [ExportRenderer],
        /// [ExportCell] and [ExportEffect] registrations of the loaded assemblies; later calls only set Context.</summary>
        public static void Init(AContext activity, Android.OS.Bundle bundle)
        {
            Context = activity;

            if (!IsInitialized)
            {
                Device.SetIdiom(TargetIdiom.Phone);
                Device.PlatformServices = new AndroidPlatformServices();
                Device.Info = new AndroidDeviceInfo();
                DependencyService.Register<ISystemResourcesProvider, AndroidSystemResources>();
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
                IsInitialized = true;
            }
        }
    }

    // Xamarin.Forms declares the registration attributes in each platform assembly, not in the portable core.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using Android = global::Android;
    using FormsApplication = Xamarin.Forms.Application;

    /// <summary>Runs the application's lifecycle as Xamarin.Forms does: SendStart at the first OnStart, SendSleep
    /// at OnStop after OnPause, SendResume at OnStart after OnRestart; the back key goes to the shown page first.</summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private FormsApplication _application;
        private bool _started, _restarting, _paused;

        /// <summary>
        /// Both resource ids are stored but never read here. Xamarin.Forms inflates these layouts
        /// for the tab bar and the toolbar.
        /// </summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }
        internal FormsPlatform Platform { get; private set; }

        protected void LoadApplication(FormsApplication application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            FormsApplication.Current = application;
            Platform?.Dispose();
            Platform = new FormsPlatform(this, application);

            if (_started)
            {
                application.SendStart();
            }
        }

        /// <summary>As Forms' PopupManager: a page's DisplayAlert shows an alert dialog, whose buttons answer it.</summary>
        protected internal override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this, 0).SetTitle(alert.Title).SetMessage(alert.Message)
                    .SetPositiveButton(alert.Accept, (s, e) => alert.Result.TrySetResult(true))
                    .SetNegativeButton(alert.Cancel, (s, e) => alert.Result.TrySetResult(false)).Create();
                dialog.DismissEvent += (s, e) => alert.Result.TrySetResult(false);
                dialog.Show();
            });
        }

        protected internal override void OnStart()
        {
            base.OnStart();

            if (_restarting)
            {
                _application?.SendResume();
            }
            else if (!_started)
            {
                _application?.SendStart();
            }

            _started = true;
            _restarting = false;
        }

        protected internal override void OnRestart()
        {
            base.OnRestart();
            _restarting = true;
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            _paused = false;
        }

        protected internal override void OnPause()
        {
            base.OnPause();
            _paused = true;
        }

        protected internal override void OnStop()
        {
            base.OnStop();

            if (_paused)
            {
                _application?.SendSleep();
            }
        }

        protected internal override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            Platform?.Dispose();
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (!(Platform?.SendBackButtonPressed() ?? false))
            {
                base.OnBackPressed();
            }
        }
    }

    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !MainThread.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, whatever the device's night mode. Xamarin.Forms reads the system's UI
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
        public Ticker CreateTicker() => new AndroidTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Phone.DeviceDir("files/.config").AbsolutePath);
        public void QuitApplication() => Phone.CurrentActivity?.Finish();

        /// <summary>Views are not measured natively: a leaf view asks for at most 100 x 40.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));

        /// <summary>As Handler.PostDelayed: the callback runs on the main thread for as long as it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                {
                    MainThread.Post(Tick, interval);
                }
            }

            MainThread.Post(Tick, interval);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
                NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16, NamedSize.Title => 24,
                _ => typeof(InputView).IsAssignableFrom(targetElementType) ? 18 : 14
            };

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
        }

        /// <summary>Starts a VIEW intent for the URI, which the phone records.</summary>
        public void OpenUriAction(Uri uri) =>
            (Forms.Context ?? Android.App.Application.Context).StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.OriginalString)).AddFlags(Android.Content.ActivityFlags.NewTask));
    }

    /// <summary>The app's isolated storage: a folder of the device's files.</summary>
    internal sealed class IsolatedStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public IsolatedStorage(string root) => _root = root;

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(_root, path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(_root, path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(_root, path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(Path.Combine(_root, path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Path.Combine(_root, path), mode, access, share));
    }

    /// <summary>Ticks about 60 times a second on the main-thread queue while animations run.</summary>
    internal sealed class AndroidTicker : Ticker
    {
        private bool _enabled;

        protected override void DisableTimer() => _enabled = false;

        protected override void EnableTimer()
        {
            if (!_enabled)
            {
                _enabled = true;
                MainThread.Post(Tick, TimeSpan.FromMilliseconds(16));
            }
        }

        private void Tick()
        {
            if (_enabled)
            {
                SendSignals(-1);
                MainThread.Post(Tick, TimeSpan.FromMilliseconds(16));
            }
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The pixel size is fixed at 1080 x 2220 here, where Xamarin.Forms reads the display
        /// metrics. With a density of 2.75, the scaled size below is about 392.7 x 807.3.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2220);
        public override Size ScaledScreenSize => new Size(1080 / Phone.Density, 2220 / Phone.Density);
        public override double ScalingFactor => Phone.Density;
    }

    /// <summary>The Device.Styles that the Application constructor asks DependencyService for.</summary>
    internal sealed class AndroidSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary
        {
            [Device.Styles.TitleStyleKey] = Style(24),
            [Device.Styles.SubtitleStyleKey] = Style(16),
            [Device.Styles.BodyStyleKey] = Style(16),
            [Device.Styles.CaptionStyleKey] = Style(12),
            [Device.Styles.ListItemTextStyleKey] = Style(16),
            [Device.Styles.ListItemDetailTextStyleKey] = Style(14)
        };

        private static Style Style(double fontSize) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
    }
}
