/*
 * Receives Firebase push tokens and messages for the app. A new token triggers push registration
 * through the API client. An incoming message is routed by its shape to one of three notification
 * builders, to removal of an earlier notification by tag, or to the incoming push handler as a
 * data command. The notifications open MainActivity with the message data copied into intent
 * extras, and they use a tag-derived id, so a later message with the same tag replaces the earlier
 * notification and a delete message cancels it. Message fields come from the
 * RemoteMessageExtensions helpers.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using GardaRia.Droid.Helpers;
using GardaRia.Networking;
using DryIoc;
using FFImageLoading;
using Firebase.Messaging;
using MetroLog;
using Xamarin.Forms;

namespace GardaRia.Droid.Adapters.Firebase.Messaging
{
    [Service (Exported = true)]
    [IntentFilter (new [] {"com.google.firebase.MESSAGING_EVENT"})]
    public class AppFirebaseMessagingService : FirebaseMessagingService
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<AppFirebaseMessagingService>();

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            _logger.Debug($"OnTokenRefresh; refreshedToken is {(string.IsNullOrEmpty(token) ? "" : "not")} empty; Forms.IsInitialized = {Xamarin.Forms.Forms.IsInitialized}");

            // The service can be started without any activity having run, so Forms is initialized
            // here before App.Container is used.
            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(this, null);
            }

            // The returned task is not awaited, so OnNewToken returns before registration
            // finishes.
            App.Container.Resolve<IApiClient>().RegisterPushAsync();
        }

        public override async void OnMessageReceived(RemoteMessage message)
        {
            _logger.Debug($"OnMessageReceived; From: {message.From}; Forms.IsInitialized = {Xamarin.Forms.Forms.IsInitialized}");

            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(this, null);
            }

            var commandHandler = App.Container.Resolve<IIncommingPushHandler>();

            // The order of checks matters: a notification payload wins over data, an image wins
            // over a plain title, and the delete action is tested before the generic action. For
            // example, a data-only message with a title and action delete_notification shows a
            // notification instead of removing one, and delete_notification never reaches the
            // command handler.
            if (message.GetNotification() != null)
            {
                if (message.HasImageUrl())
                {
                    SendComplexDataNotification(message);
                }
                else
                {
                    SendSimpleNotification(message);
                }
            }
            else if (message.HasImageUrl())
            {
                SendComplexDataNotification(message);
            }
            else if (message.HasTitle())
            {
                SendSimpleDataNotification(message);
            }
            else if (message.IsRemoveNotification())
            {
                RemoveNotification(message.GetTag());
            }
            else if (message.Data != null && message.Data.TryGetValue("action", out string command))
            {
                await commandHandler.ProcessDataCommandAsync(command);
            }
            else
            {
                _logger.Error($"Unknown data message: {message}");
            }
        }

        private void RemoveNotification(string tag)
        {
            // An empty or missing tag cancels nothing, since notifications shown without a tag get
            // a random id that cannot be recomputed.
            if (!string.IsNullOrEmpty(tag))
            {
                NotificationManager notificationManager = NotificationManager.FromContext(this);
                // Uses the same tag and tag hash that GetNotificationId and SendSimpleNotification
                // use when posting, so the pair matches the notification that was shown.
                notificationManager.Cancel(tag, tag.GetHashCode());
            }
        }

        private void SendSimpleNotification(RemoteMessage message)
        {
            RemoteMessage.Notification notification = message.GetNotification();

            _logger.Debug($"SendNotification; Title: {notification.Title} Body: {notification.Body}");

            // ClearTop removes activities above an existing MainActivity instead of stacking a new
            // one, and every data entry becomes a string extra for that activity.
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            if (message.Data != null)
            {
                foreach (var data in message.Data)
                {
                    intent.PutExtra(data.Key, data.Value);
                }
            }

            // Request code is always 0 here, so each new simple notification's intent replaces
            // the extras of an earlier pending one.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, (ApiHelper.HasPendingIntentRestrictions ? PendingIntentFlags.Immutable | PendingIntentFlags.OneShot : PendingIntentFlags.OneShot) | PendingIntentFlags.UpdateCurrent);
            NotificationManager notificationManager = NotificationManager.FromContext(this);

            // Title and body are used as plain text here, unlike the data builders, which parse
            // HTML. Sound is on when the payload names any sound.
            var notif = NotificationHelper.CreateNotification(this, pendingIntent, new Java.Lang.String(notification.Title), new Java.Lang.String(notification.Body), message.GetNumberCount(), notification.Sound != null);

            // Without a tag, a random GUID hash is used, so untagged notifications never replace
            // each other.
            int notificationId = (notification.Tag ?? System.Guid.NewGuid().ToString()).GetHashCode();
            notificationManager.Notify(notification.Tag, notificationId, notif);
        }

        private void SendSimpleDataNotification(RemoteMessage message)
        {
            Java.Lang.ICharSequence title;
            Java.Lang.ICharSequence body;

            // ApiHelper selects the FromHtml overload that takes flags where it exists. The
            // parsed, styled text is wrapped in a SpannableString and used as the notification
            // text.
            if (ApiHelper.HasNewFromHtmlMethod)
            {
                title = new SpannableString(Html.FromHtml(message.GetTitle(), FromHtmlOptions.ModeLegacy));
                body = new SpannableString(Html.FromHtml(message.GetBody(), FromHtmlOptions.ModeLegacy));
            }
            else
            {
                title = new SpannableString(Html.FromHtml(message.GetTitle()));
                body = new SpannableString(Html.FromHtml(message.GetBody()));
            }

            Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            if (message.Data != null)
            {
                foreach (var data in message.Data)
                {
                    intent.PutExtra(data.Key, data.Value);
                }
            }

            // The notification id doubles as the PendingIntent request code, so messages with
            // different tags get separate intents. OneShot lets each intent fire once, and
            // Immutable is added when ApiHelper reports the restriction.
            int notificationId = message.GetNotificationId();
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, ApiHelper.HasPendingIntentRestrictions ? PendingIntentFlags.Immutable | PendingIntentFlags.OneShot : PendingIntentFlags.OneShot);
            NotificationManager notificationManager = NotificationManager.FromContext(this);

            var notif = NotificationHelper.CreateNotification(this, pendingIntent, title, body, message.GetNumberCount(), message.HasSound());

            notificationManager.Notify(message.GetTag(), notificationId, notif);
        }

        private void SendComplexDataNotification(RemoteMessage message)
        {
            Bitmap image = null;

            try
            {
                // Blocks until the image is downloaded. Any failure, including one wrapped by
                // Result, falls back to the app's notification icon, so a notification is still
                // shown.
                image = ImageService.Instance
                                  .LoadUrl(message.GetImageUrl())
                                  .AsBitmapDrawableAsync()
                                  .Result
                                  .Bitmap;
            }
            catch (System.Exception e)
            {
                _logger.Warn($"FFImageLoading could not load the notification image: {e}");
                image = BitmapFactory.DecodeResource(this.Resources, Resource.Mipmap.icon_notification);
            }

            Java.Lang.ICharSequence title;
            Java.Lang.ICharSequence body;

            if (ApiHelper.HasNewFromHtmlMethod)
            {
                title = new SpannableString(Html.FromHtml(message.GetTitle(), FromHtmlOptions.ModeLegacy));
                body = new SpannableString(Html.FromHtml(message.GetBody(), FromHtmlOptions.ModeLegacy));
            }
            else
            {
                title = new SpannableString(Html.FromHtml(message.GetTitle()));
                body = new SpannableString(Html.FromHtml(message.GetBody()));
            }

            Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            if (message.Data != null)
            {
                foreach (var data in message.Data)
                {
                    intent.PutExtra(data.Key, data.Value);
                }
            }

            int notificationId = message.GetNotificationId();
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, ApiHelper.HasPendingIntentRestrictions ? PendingIntentFlags.Immutable | PendingIntentFlags.OneShot : PendingIntentFlags.OneShot);
            NotificationManager notificationManager = NotificationManager.FromContext(this);

            // Same as the simple data builder, except that the bitmap is passed to the image
            // overload of CreateNotification.
            var notif = NotificationHelper.CreateNotification(this, pendingIntent, image, title, body, message.GetNumberCount(), message.HasSound());

            notificationManager.Notify(message.GetTag(), notificationId, notif);
        }
    }
}
