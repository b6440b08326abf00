// Stands in for Xamarin.Facebook (Core, Login), ModernHttpClient, ShortcutBadger (the launcher badge, kept in
// Phone.BadgeCount) and the Android parts of FFImageLoading, CarouselView.FormsPlugin and Acr.UserDialogs.
// Facebook login starts its activity (recorded) and answers through the activity's OnActivityResult and the
// CallbackManager: cancelled unless the phone has a token to answer with. NativeMessageHandler is a real
// HttpClientHandler, FFImageLoading downloads for real, and the dialogs are stand-in Android dialogs the phone
// reads and presses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidStandIn;
using AndroidX.AppCompat.App;
using Activity = Android.App.Activity;
using Dialog = Android.App.Dialog;

[assembly: Xamarin.Forms.ExportRenderer(typeof(FFImageLoading.Forms.CachedImage), typeof(FFImageLoading.Forms.Platform.CachedImageRenderer))]

namespace Xamarin.Facebook
{
    public sealed class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token) => Token = token;

        public string Token { get; }
        public static AccessToken CurrentAccessToken { get; internal set; }
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    /// <summary>Hands an activity result to the callback registered for its request code.</summary>
    internal sealed class CallbackManager : Java.Lang.Object, ICallbackManager
    {
        internal readonly Dictionary<int, Func<int, Intent, bool>> Callbacks = new Dictionary<int, Func<int, Intent, bool>>();

        public bool OnActivityResult(int requestCode, int resultCode, Intent data) => Callbacks.TryGetValue(requestCode, out var callback) && callback(resultCode, data);
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public class FacebookException : Java.Lang.RuntimeException
    {
        public FacebookException(string message) : base(message) { }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken) => AccessToken = accessToken;

        public AccessToken AccessToken { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        private const int LoginRequestCode = 64206;
        private const string TokenExtra = "com.facebook.LoginFragment:Result";

        public static LoginManager Instance { get; } = new LoginManager();

        public virtual void UnregisterCallback(ICallbackManager callbackManager) => ((CallbackManager)callbackManager).Callbacks.Remove(LoginRequestCode);
        public virtual void LogOut() => AccessToken.CurrentAccessToken = null;

        public virtual void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) =>
            ((CallbackManager)callbackManager).Callbacks[LoginRequestCode] = (resultCode, data) =>
            {
                var token = data?.GetStringExtra(TokenExtra);

                // Every answer without a token, failures included, goes to OnCancel here, and
                // OnError is never called; the Facebook SDK reports login errors through OnError.
                if (resultCode == (int)Result.Ok && token != null)
                {
                    callback.OnSuccess(new LoginResult(AccessToken.CurrentAccessToken = new AccessToken(token)));
                }
                else
                {
                    callback.OnCancel();
                }

                return true;
            };

        /// <summary>Starts Facebook's login activity for a result (recorded); it answers on the main thread: Ok with
        /// Phone.FacebookToken if the phone has one, else cancelled.</summary>
        public void LogIn(Activity activity, ICollection<string> permissions)
        {
            activity.StartActivityForResult(new Intent().SetComponent(new ComponentName(activity.PackageName, "com.facebook.FacebookActivity")).PutExtra("permissions", string.Join(",", permissions)), LoginRequestCode);
            var token = Phone.FacebookToken;
            var data = token == null ? new Intent() : new Intent().PutExtra(TokenExtra, token);
            MainThread.Post(() => activity.OnActivityResult(LoginRequestCode, token == null ? Result.Canceled : Result.Ok, data));
        }
    }
}

namespace ModernHttpClient
{
    /// <summary>A plain HttpClientHandler that applies Timeout to each request and, with DisableCaching, asks for
    /// no cached answers; each request first waits the phone's NetworkDelay.</summary>
    public class NativeMessageHandler : HttpClientHandler
    {
        public TimeSpan? Timeout { get; set; }
        public bool DisableCaching { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.CacheControl = DisableCaching ? new CacheControlHeaderValue { NoCache = true, NoStore = true } : request.Headers.CacheControl;

            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(Timeout ?? System.Threading.Timeout.InfiniteTimeSpan);

                try
                {
                    await Task.Delay(Phone.NetworkDelay, timeout.Token);
                    Phone.CountRequest(1);

                    try
                    {
                        var response = await base.SendAsync(request, timeout.Token);
                        await response.Content.LoadIntoBufferAsync();
                        return response;
                    }
                    finally
                    {
                        // Counted a moment longer, until the answer has reached the app's code.
                        _ = Task.Delay(200).ContinueWith(_ => Phone.CountRequest(-1));
                    }
                }
                catch (OperationCanceledException e) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException("The request timed out after " + Timeout, new TimeoutException(e.Message, e));
                }
            }
        }
    }

    public class CaptiveNetworkException : WebException
    {
        public CaptiveNetworkException(Uri sourceUri, Uri destinationUri) : base("Hostnames don't match, you are probably on a captive network") { }
    }
}

namespace ME.Leolin.Shortcutbadger
{
    public static class ShortcutBadger
    {
        /// <summary>Shows the count on the launcher icon; 0 removes it.</summary>
        public static bool ApplyCount(Context context, int badgeCount)
        {
            // This always reports success in this stub, whereas ShortcutBadger returns false when
            // the launcher does not support badges.
            Phone.BadgeCount = badgeCount;
            return true;
        }
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter : IDisposable
    {
        internal TaskParameter(IImageService service, string url) => (Service, Url) = (service, url);

        internal IImageService Service { get; }
        internal string Url { get; }

        public void Dispose() { }
    }
}

namespace FFImageLoading.Drawables
{
    public class SelfDisposingBitmapDrawable : Android.Graphics.Drawables.BitmapDrawable
    {
        public SelfDisposingBitmapDrawable(Android.Graphics.Bitmap bitmap) : base(bitmap) { }
    }
}

namespace FFImageLoading
{
    public static class ImageServiceExtensions
    {
        /// <summary>
        /// cacheDuration is ignored and nothing is cached, unlike FFImageLoading, which keeps
        /// loaded images in its memory and disk caches.
        /// </summary>
        public static Work.TaskParameter LoadUrl(this IImageService service, string url, TimeSpan? cacheDuration = null) => new Work.TaskParameter(service, url);
    }

    public static class TaskParameterPlatformExtensions
    {
        private static readonly HttpClient DefaultClient = new HttpClient();

        /// <summary>Downloads the image with the configured HttpClient; fails for a bad URL, an HTTP error or bytes
        /// that are no image.</summary>
        public static async Task<Drawables.SelfDisposingBitmapDrawable> AsBitmapDrawableAsync(this Work.TaskParameter parameters)
        {
            var bytes = await (parameters.Service.Config?.HttpClient ?? DefaultClient).GetByteArrayAsync(new Uri(parameters.Url)).ConfigureAwait(false);
            return new Drawables.SelfDisposingBitmapDrawable(Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length) ?? throw new BadImageFormatException("Not an image: " + parameters.Url));
        }
    }
}

namespace FFImageLoading.Extensions
{
    public static class UnitsExtensions
    {
        public static int DpToPixels(this double dp) => (int)Math.Round(dp * Phone.Density);
    }
}

namespace FFImageLoading.Forms.Platform
{
    /// <summary>Loads the element's URI image with the image service and raises the element's Success or Error, as the
    /// library's renderer does; it draws nothing.</summary>
    public class CachedImageRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<CachedImage, Android.Views.View>
    {
        public CachedImageRenderer(Context context) : base(context) { }

        public static void Init(bool? enableFastRenderer) { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<CachedImage> e)
        {
            base.OnElementChanged(e);
            LoadAsync(e.NewElement);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CachedImage.SourceProperty.PropertyName)
            {
                LoadAsync(Element);
            }
        }

        private static async void LoadAsync(CachedImage element)
        {
            if (element?.Source is Xamarin.Forms.UriImageSource source)
            {
                try
                {
                    await ImageService.Instance.LoadUrl(source.Uri.AbsoluteUri).AsBitmapDrawableAsync();
                    MainThread.Post(() => element.OnSuccess(new CachedImageEvents.SuccessEventArgs()));
                }
                catch (Exception e)
                {
                    MainThread.Post(() => element.OnError(new CachedImageEvents.ErrorEventArgs(e)));
                }
            }
        }
    }
}

namespace CarouselView.FormsPlugin.Droid
{
    /// <summary>Not registered as a renderer: CarouselViewControl elements get none in the stand-in.</summary>
    public class CarouselViewRenderer
    {
        public static void Init() { }
    }

    public class HorizontalViewPager : Android.Views.ViewGroup
    {
        public HorizontalViewPager(Context context) : base(context) { }
    }
}

namespace Acr.UserDialogs.Builders
{
    public interface IAlertDialogBuilder<in T>
    {
        Dialog Build(Activity activity, T config);
        Dialog Build(AppCompatActivity activity, T config);
    }
}

namespace Acr.UserDialogs.Fragments
{
    public abstract class AbstractAppCompatDialogFragment<T> : AppCompatDialogFragment where T : class
    {
        public T Config { get; set; }
        public AppCompatActivity AppCompatActivity => Activity as AppCompatActivity;

        /// <summary>Makes the dialog from Config and routes its keys to OnKeyPress.</summary>
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            var dialog = CreateDialog(Config);
            dialog.KeyPress += OnKeyPress;
            return dialog;
        }

        protected virtual void OnKeyPress(object sender, DialogKeyEventArgs args) { }
        protected abstract Dialog CreateDialog(T config);
    }
}

namespace Acr.UserDialogs
{
    using Acr.UserDialogs.Fragments;

    /// <summary>Shows toasts and dialogs on the activity TopActivityFunc gives, on the main thread. Confirm and alert
    /// dialogs are not cancelable; the back key answers a confirm dialog with "cancel".</summary>
    public class UserDialogsImpl : IUserDialogs
    {
        public UserDialogsImpl(Func<Activity> getTopActivity) => TopActivityFunc = getTopActivity;

        public Func<Activity> TopActivityFunc { get; set; }

        public virtual IDisposable Toast(ToastConfig cfg)
        {
            var activity = TopActivityFunc();
            // Only cfg.Message is used here, always shown for ToastLength.Long, whereas
            // Acr.UserDialogs also applies the config's duration.
            activity.RunOnUiThread(() => Android.Widget.Toast.MakeText(activity, cfg.Message, Android.Widget.ToastLength.Long).Show());
            // The returned handle does nothing in this stub, whereas Acr.UserDialogs dismisses the
            // toast when it is disposed.
            return new Disposable(() => { });
        }

        public virtual IDisposable Confirm(ConfirmConfig config)
        {
            var activity = TopActivityFunc();
            return Show(activity, () =>
            {
                var dialog = new Android.App.AlertDialog.Builder(activity, config.AndroidStyleId ?? 0).SetCancelable(false).SetTitle(config.Title).SetMessage(config.Message)
                    .SetPositiveButton(config.OkText, (s, a) => config.OnAction?.Invoke(true))
                    .SetNegativeButton(config.CancelText, (s, a) => config.OnAction?.Invoke(false))
                    .Create();
                dialog.KeyPress += (s, a) =>
                {
                    if (a.KeyCode == Android.Views.Keycode.Back)
                    {
                        a.Handled = true;
                        config.OnAction?.Invoke(false);
                        dialog.Dismiss();
                    }
                };
                return dialog;
            });
        }

        public virtual IDisposable Alert(AlertConfig config)
        {
            var activity = TopActivityFunc();
            // Alert ignores config.AndroidStyleId here and always builds with the default theme,
            // unlike Confirm above.
            return Show(activity, () => new Android.App.AlertDialog.Builder(activity, 0).SetCancelable(false).SetTitle(config.Title).SetMessage(config.Message)
                .SetPositiveButton(config.OkText, (s, a) => config.OnAction?.Invoke()).Create());
        }

        public virtual async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var result = new TaskCompletionSource<bool>();
            config.OnAction = config.OnAction == null ? x => result.TrySetResult(x) : throw new ArgumentException("OnAction should not be set as async will not use it");
            var dialog = Confirm(config);

            using (cancelToken?.Register(() => Cancel(dialog, result)))
            {
                return await result.Task;
            }
        }

        public virtual Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? ConfirmConfig.DefaultOkText, CancelText = cancelText ?? ConfirmConfig.DefaultCancelText }, cancelToken);

        public virtual async Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            var result = new TaskCompletionSource<bool>();
            config.OnAction = config.OnAction == null ? () => result.TrySetResult(true) : throw new ArgumentException("OnAction should not be set as async will not use it");
            var dialog = Alert(config);

            using (cancelToken?.Register(() => Cancel(dialog, result)))
            {
                await result.Task;
            }
        }

        protected virtual IDisposable Show(Activity activity, Func<Dialog> dialogBuilder)
        {
            Dialog dialog = null;
            activity.RunOnUiThread(() => (dialog = dialogBuilder()).Show());
            return new Disposable(() => activity.RunOnUiThread(() => dialog?.Dismiss()));
        }

        protected virtual IDisposable ShowDialog<TFragment, TConfig>(AppCompatActivity activity, TConfig config)
            where TFragment : AbstractAppCompatDialogFragment<TConfig>
            where TConfig : class, new()
        {
            var fragment = (TFragment)Activator.CreateInstance(typeof(TFragment));
            fragment.Config = config;
            activity.RunOnUiThread(() => fragment.Show(activity.SupportFragmentManager, typeof(TConfig).FullName));
            return new Disposable(() => activity.RunOnUiThread(fragment.Dismiss));
        }

        private static void Cancel(IDisposable dialog, TaskCompletionSource<bool> result)
        {
            dialog.Dispose();
            result.TrySetCanceled();
        }

        private sealed class Disposable : IDisposable
        {
            private readonly Action _dispose;

            public Disposable(Action dispose) => _dispose = dispose;

            public void Dispose() => _dispose();
        }
    }
}
