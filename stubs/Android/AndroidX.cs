// Stands in for the Xamarin.AndroidX bindings (Core, AppCompat, Fragment, Browser, ExifInterface): the activity
// and dialog-fragment bases, the AppCompat alert dialog, the list popup the phone picks from, Custom Tabs (a
// recorded intent), FileProvider URIs, notification helpers and EXIF attributes, which are ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace AndroidX.Fragment.App
{
    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity activity) => Activity = activity;

        internal Activity Activity { get; }
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity() => SupportFragmentManager = new FragmentManager(this);

        public FragmentManager SupportFragmentManager { get; }
    }

    /// <summary>Show makes the dialog through OnCreateDialog and shows it; Dismiss closes it.</summary>
    public class DialogFragment : Java.Lang.Object
    {
        private Dialog _dialog;

        public Activity Activity { get; private set; }

        public virtual Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState) => new Dialog();
        public virtual void Dismiss() => _dialog?.Dismiss();

        public virtual void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            // Here the dialog is made and shown at once, inside Show. In AndroidX, Show commits a
            // fragment transaction, and OnCreateDialog runs later, when the fragment is created.
            _dialog = OnCreateDialog(null);
            _dialog.Show();
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Fragment.App.FragmentActivity
    {
    }

    public class AppCompatDialog : Dialog
    {
    }

    public class AppCompatDialogFragment : Fragment.App.DialogFragment
    {
    }

    public class AlertDialog : AppCompatDialog
    {
        public class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            /// <summary>
            /// Both arguments are ignored here, while the AppCompat builder uses the context and
            /// theme to style the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) { }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }

    /// <summary>While shown it is Phone.OpenPopup, whose rows the phone reads and picks.</summary>
    public class ListPopupWindow : Java.Lang.Object
    {
        public ListPopupWindow(Context context) { }

        public virtual View AnchorView { get; set; }
        public virtual int Width { get; set; }
        public virtual bool Modal { get; set; }
        public virtual bool IsShowing => Phone.OpenPopup == this;
        internal IListAdapter Adapter { get; private set; }
        internal AdapterView.IOnItemClickListener ItemClickListener { get; private set; }

        public virtual void SetAdapter(IListAdapter adapter) => Adapter = adapter;
        public virtual void SetOnItemClickListener(AdapterView.IOnItemClickListener clickListener) => ItemClickListener = clickListener;
        public virtual void Show() => Phone.OpenPopup = this;
        public virtual void Dismiss() => Phone.OpenPopup = IsShowing ? null : Phone.OpenPopup;
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public sealed class CustomTabsIntent : Java.Lang.Object
    {
        private CustomTabsIntent(Intent intent) => Intent = intent;

        public Intent Intent { get; }

        /// <summary>Starts the VIEW intent, which the phone records.</summary>
        public void LaunchUrl(Context context, Android.Net.Uri url) => context.StartActivity(Intent.SetData(url));

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Intent _intent = new Intent(Intent.ActionView);

            public Builder SetToolbarColor(int color) => this.With(_ => _intent.PutExtra("android.support.customtabs.extra.TOOLBAR_COLOR", color));
            public CustomTabsIntent Build() => new CustomTabsIntent(_intent);
        }
    }
}

namespace AndroidX.Core.App
{
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public bool AreNotificationsEnabled() => NotificationManager.FromContext(null).AreNotificationsEnabled();
    }

    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetContentTitle(Java.Lang.ICharSequence title) => this.With(_ => _notification.Extras.PutString(Notification.ExtraTitle, title?.ToString()));
            public Builder SetContentText(Java.Lang.ICharSequence text) => this.With(_ => _notification.Extras.PutString(Notification.ExtraText, text?.ToString()));
            public Builder SetContentTitle(string title) => SetContentTitle(new Java.Lang.String(title));
            public Builder SetContentText(string text) => SetContentText(new Java.Lang.String(text));
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this.With(_ => _notification.LargeIcon = icon);
            public Builder SetContentIntent(PendingIntent intent) => this.With(_ => _notification.ContentIntent = intent);
            public Builder SetNumber(int number) => this.With(_ => _notification.Number = number);
            public Builder SetSound(Android.Net.Uri sound) => this.With(_ => _notification.Sound = sound);
            public Builder SetStyle(Style style) => this.With(_ => style.Apply(_notification));
            /// <summary>
            /// The small icon, auto-cancel and priority are dropped here, while NotificationCompat
            /// sets each of them on the built notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetPriority(int priority) => this;
            public Notification Build() => _notification;
        }

        public abstract class Style : Java.Lang.Object
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigPictureStyle : Style
        {
            /// <summary>
            /// The bitmap is dropped here, and Apply adds nothing, while AndroidX puts the picture
            /// into the notification's extras.
            /// </summary>
            public BigPictureStyle BigPicture(Android.Graphics.Bitmap b) => this;
            internal override void Apply(Notification notification) { }
        }

        public class BigTextStyle : Style
        {
            private string _text;

            public BigTextStyle BigText(Java.Lang.ICharSequence text) => this.With(_ => _text = text?.ToString());
            /// <summary>
            /// Here the big text replaces the notification's content text. NotificationCompat keeps
            /// the content text and stores the big text under its own extra.
            /// </summary>
            internal override void Apply(Notification notification) => notification.Extras.PutString(Notification.ExtraText, _text);
        }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context context, int id) => context.GetColor(id);
    }

    /// <summary>Gives content://{authority}/files{absolute path} URIs, which the ContentResolver maps back to the file.</summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // Any absolute path is accepted here. AndroidX maps the file through the path roots
            // declared in the provider's XML metadata and throws for a file outside them.
            var uri = Android.Net.Uri.Parse("content://" + authority + "/files" + string.Join("/", file.AbsolutePath.Split('/').Select(Uri.EscapeDataString)));

            lock (ContentResolver.SharedFiles)
            {
                ContentResolver.SharedFiles[uri.ToString()] = file.AbsolutePath;
            }

            return uri;
        }
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public sealed class DrawableCompat : Java.Lang.Object
    {
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;
        /// <summary>
        /// Tinting does nothing here, unlike DrawableCompat, which applies the tint to the
        /// drawable.
        /// </summary>
        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint) { }
    }
}

namespace AndroidX.ExifInterface.Media
{
    /// <summary>Ignores the attributes it is given; the file is not rewritten.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagDatetime = "DateTime";
        public const string TagDatetimeOriginal = "DateTimeOriginal";

        public ExifInterface(Java.IO.FileDescriptor fileDescriptor) { }

        public virtual void SetAttribute(string tag, string value) { }
        public virtual void SaveAttributes() { }
    }
}
