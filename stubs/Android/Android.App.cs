// Stands in for Mono.Android's Android.App: activities (their lifecycle driven by AndroidStandIn.Phone), the
// application and services, dialogs whose buttons the phone presses, notifications the NotificationManager keeps
// with their PendingIntent, and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0, FirstUser = 1, Ok = -1
    }

    public class Application : Context
    {
        public Application() { }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>The started application (Phone.StartApplication), or a plain one before that.</summary>
        public static Context Context => Phone.ApplicationContext;

        public virtual void OnCreate() { }
    }

    public class Service : Context
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }

    public class Activity : Context
    {
        internal bool StartedOnce, Started, Resumed;

        public virtual Intent Intent { get; set; }
        public virtual Views.LayoutInflater LayoutInflater => new Views.LayoutInflater(this);
        public virtual Views.Window Window { get; } = new Views.Window();
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; internal set; }

        /// <summary>
        /// The theme id is ignored here, unlike Android, which applies that theme to the activity.
        /// </summary>
        public virtual void SetTheme(int resid) { }

        /// <summary>Runs now on the main thread, else posts to it, as Android does.</summary>
        public void RunOnUiThread(Action action)
        {
            if (MainThread.IsMainThread)
            {
                action();
            }
            else
            {
                MainThread.Post(action);
            }
        }

        /// <summary>Marks the activity finishing; its pause, stop and destroy then follow on the main thread.</summary>
        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                MainThread.Post(() => Phone.Destroy(this));
            }
        }

        /// <summary>
        /// nonRoot is ignored here, and the activity is always paused and true returned. Android
        /// moves a non-root activity's task only when nonRoot is true, and otherwise returns false.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Phone.Pause(this);
            return true;
        }

        /// <summary>Finishes the activity; from Android 12 on a root activity only moves to the back.</summary>
        public virtual void OnBackPressed()
        {
            // Here every activity on SDK 31 or later moves to the back. On Android only a root
            // launcher activity does, and other activities still finish.
            if (Phone.SdkInt >= 31)
            {
                MoveTaskToBack(true);
            }
            else
            {
                Finish();
            }
        }

        public override void StartActivity(Intent intent) => Phone.RecordStart(this, intent, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivityForResult(intent, requestCode, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => Phone.RecordStart(this, intent, requestCode);

        /// <summary>Answered on the main thread through OnRequestPermissionsResult: granted unless denied.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => Phone.IsDenied(p) ? Permission.Denied : Permission.Granted).ToArray();
            MainThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        // Protected to the app (which overrides them as protected); the phone calls them.
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
    }

    public class Dialog : Java.Lang.Object
    {
        internal string TitleText, MessageText;
        internal bool Cancelable = true;
        internal readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

        public event EventHandler<DialogKeyEventArgs> KeyPress;
        public event EventHandler DismissEvent;

        public bool IsShowing { get; private set; }

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>Shows the dialog on top of the phone's open dialogs.</summary>
        public virtual void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                Phone.DialogList.Add(this);
            }
        }

        public virtual void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Phone.DialogList.Remove(this);
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The back key: KeyPress handlers first, then a cancelable dialog closes.</summary>
        internal void PressBack()
        {
            var args = new DialogKeyEventArgs(Views.Keycode.Back);
            KeyPress?.Invoke(this, args);

            if (!args.Handled && Cancelable)
            {
                Dismiss();
            }
        }

        /// <summary>Runs the button's handler, then closes the dialog, as an AlertDialog button does.</summary>
        internal void Press(int which)
        {
            Buttons.First(b => b.Which == which).Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        public class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            /// <summary>
            /// Both arguments are ignored here, while Android uses the context and theme resource
            /// to style the dialog it builds.
            /// </summary>
            public Builder(Context context, int themeResId) { }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000, NoCreate = 0x20000000, OneShot = 0x40000000
    }

    /// <summary>As on Android, the same request code with an equal intent (action, data, type, package, component,
    /// categories) gives the existing PendingIntent, extras included, unless UpdateCurrent or CancelCurrent.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> Active = new List<PendingIntent>();
        private readonly int _requestCode;
        private readonly PendingIntentFlags _flags;

        private PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags)
        {
            _requestCode = requestCode;
            Intent = new Intent(intent);
            _flags = flags;
        }

        internal Intent Intent { get; private set; }

        /// <summary>
        /// The context is ignored, and flags without Immutable are accepted. Android throws
        /// IllegalArgumentException for apps targeting Android 12 or later unless the PendingIntent
        /// is marked immutable or mutable.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Active)
            {
                var existing = Active.FirstOrDefault(p => p._requestCode == requestCode && Key(p.Intent) == Key(intent));

                if (existing != null && flags.HasFlag(PendingIntentFlags.CancelCurrent))
                {
                    existing.Cancel();
                }
                else if (existing != null)
                {
                    existing.Intent = flags.HasFlag(PendingIntentFlags.UpdateCurrent) ? new Intent(intent) : existing.Intent;
                    return existing;
                }

                var created = flags.HasFlag(PendingIntentFlags.NoCreate) ? null : new PendingIntent(requestCode, intent, flags);
                if (created != null)
                {
                    Active.Add(created);
                }

                return created;
            }
        }

        /// <summary>Delivers the intent (Phone.Deliver); a OneShot one is cancelled first.</summary>
        public void Send()
        {
            if (!Active.Contains(this))
            {
                throw new CanceledException();
            }

            if (_flags.HasFlag(PendingIntentFlags.OneShot))
            {
                Cancel();
            }

            Phone.Deliver(new Intent(Intent));
        }

        public void Cancel()
        {
            lock (Active)
            {
                Active.Remove(this);
            }
        }

        internal static void CancelAll()
        {
            lock (Active)
            {
                Active.Clear();
            }
        }

        private static string Key(Intent i) => string.Join("|", i.Action, i.DataString, i.Type, i.Package, i.Component, string.Join(",", i.Categories));

        public class CanceledException : Util.AndroidException
        {
        }
    }

    public sealed class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public Bundle Extras { get; } = new Bundle();
        public PendingIntent ContentIntent { get; set; }
        public int Number { get; set; }
        public string ChannelId { get; internal set; }
        public Graphics.Bitmap LargeIcon { get; internal set; }
        public Net.Uri Sound { get; internal set; }
    }

    public enum NotificationImportance
    {
        None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) : this(id, name?.ToString(), importance) { }

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Keeps the shown notifications (Phone.Notifications).</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public static NotificationManager FromContext(Context context) => Instance;

        public virtual void Notify(int id, Notification notification) => Notify(null, id, notification);
        public virtual void Cancel(int id) => Cancel(null, id);
        /// <summary>
        /// This stub keeps no channels, so Notify shows a notification whatever its ChannelId. From
        /// Android 8 on, a notification whose channel was never created is not shown.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }

        /// <summary>From Android 13 on, this follows the POST_NOTIFICATIONS permission.</summary>
        public bool AreNotificationsEnabled() => !Phone.IsDenied(Manifest.Permission.PostNotifications);

        /// <summary>Replaces a notification with the same tag and id; nothing shows while notifications are off.</summary>
        public virtual void Notify(string tag, int id, Notification notification)
        {
            lock (Phone.NotificationList)
            {
                Cancel(tag, id);

                if (AreNotificationsEnabled())
                {
                    Phone.NotificationList.Add(new PostedNotification(tag, id, notification));
                }
            }
        }

        public virtual void Cancel(string tag, int id)
        {
            lock (Phone.NotificationList)
            {
                Phone.NotificationList.RemoveAll(n => n.Tag == tag && n.Id == id);
            }
        }

        public virtual void CancelAll()
        {
            lock (Phone.NotificationList)
            {
                Phone.NotificationList.Clear();
            }
        }
    }

    public sealed class RecoverableSecurityException : Java.Lang.SecurityException
    {
        public RecoverableSecurityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }
}

namespace AndroidStandIn
{
    using Android.App;
    using Android.Content;

    /// <summary>The builder both AlertDialog classes (Android.App and AndroidX.AppCompat.App) share.</summary>
    public abstract class AlertDialogBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertDialogBuilder<TBuilder, TDialog>
        where TDialog : Dialog, new()
    {
        private readonly TDialog _dialog = new TDialog();

        private TBuilder Self => (TBuilder)this;

        public TBuilder SetTitle(string title) => Self.With(_ => _dialog.TitleText = title);
        public TBuilder SetMessage(string message) => Self.With(_ => _dialog.MessageText = message);
        public virtual TBuilder SetCancelable(bool cancelable) => Self.With(_ => _dialog.Cancelable = cancelable);
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, handler);
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, handler);
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, text, handler);
        /// <summary>
        /// This returns the single dialog the builder has been editing, so a later setter call
        /// still changes it and a second Create gives the same object. Android's create builds a
        /// new dialog on each call.
        /// </summary>
        public virtual TDialog Create() => _dialog;

        /// <summary>A button without text is not shown, as on Android.</summary>
        private TBuilder Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => Self.With(_ =>
        {
            _dialog.Buttons.RemoveAll(b => b.Which == (int)which);

            if (!string.IsNullOrEmpty(text))
            {
                _dialog.Buttons.Add(((int)which, text, handler));
            }
        });
    }

    /// <summary>A notification the app shows, under its tag and id.</summary>
    public sealed class PostedNotification
    {
        internal PostedNotification(string tag, int id, Notification notification)
        {
            Tag = tag;
            Id = id;
            Notification = notification;
        }

        public string Tag { get; }
        public int Id { get; }
        public Notification Notification { get; }
        public string Title => Notification.Extras.GetString(Notification.ExtraTitle);
        public string Text => Notification.Extras.GetString(Notification.ExtraText);

        public override string ToString() => $"[{Tag ?? "-"}#{Id}] {Title}: {Text}";
    }
}
