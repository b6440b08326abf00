/*
 * Handles Firebase Cloud Messaging and Android notification settings. It reads the device's FCM
 * token, joins or leaves the fixed "all" topic, checks and asks for the notification permission,
 * and creates the two notification channels. The channel IDs are public so that other code can
 * post notifications on the sound or the silent channel. Permission calls go through
 * Xamarin.Essentials with PushNotificationPermission.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using GardaRia.Adapters;
using MetroLog;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
    /// <summary>
    /// The FCM token and topic, the POST_NOTIFICATIONS permission (asked from Android 13 on) and the
    /// notification channels.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class PushNotificationAdapter : IPushNotificationAdapter
    {
        /// <summary>
        /// Android stores a channel under its ID, so a changed ID creates a new channel beside the
        /// old one.
        /// </summary>
        public const string SoundChannelId = "gardaria";
        public const string SilentChannelId = "gardaria_silent";
        private const string Topic = "all";

        readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<PushNotificationAdapter>();

        private Context Context => Activity ?? Android.App.Application.Context;
        private Activity Activity => Platform.CurrentActivity;

        /// <summary>
        /// Creates the sound and the silent channel; before Android 8 there are no channels.
        /// </summary>
        public Task InitNotificationChannelsAsync()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var manager = NotificationManager.FromContext(Context);
                // Creating a channel that already exists keeps the importance the user set, so
                // repeated calls do not reset user choices.
                manager.CreateNotificationChannel(new NotificationChannel(SoundChannelId, "Notifications", NotificationImportance.High));
                manager.CreateNotificationChannel(new NotificationChannel(SilentChannelId, "Silent notifications", NotificationImportance.Low));
            }

            return Task.CompletedTask;
        }

        public async Task<string> GetPushKeyAsync()
        {
            // The awaited value is a Java object; ToString gives the token text, and a null result
            // gives null.
            var token = await FirebaseMessaging.Instance.GetToken();
            return token?.ToString();
        }

        public async Task SubscribeAsync()
        {
            _logger.Debug("Subscribing to the push topic");
            // Subscribe and unsubscribe use the same topic, so each undoes the other.
            await FirebaseMessaging.Instance.SubscribeToTopic(Topic);
        }

        public async Task UnsubscribeAsync()
        {
            _logger.Debug("Unsubscribing from the push topic");
            await FirebaseMessaging.Instance.UnsubscribeFromTopic(Topic);
        }

        public Task<PermissionStatus> AskForPushPermissionsAsync()
        {
            // Shows the system prompt where the permission can still be asked; the returned status
            // reflects the user's answer.
            return Permissions.RequestAsync<PushNotificationPermission>();
        }

        public Task<PermissionStatus> GetPushPermissionStatusAsync()
        {
            return Permissions.CheckStatusAsync<PushNotificationPermission>();
        }

        public void OpenSystemPermissionSettings()
        {
            // Opens this app's page in the system notification settings; the action and the extra
            // key are given as raw strings.
            var intent = new Intent("android.settings.APP_NOTIFICATION_SETTINGS");
            intent.PutExtra("android.provider.extra.APP_PACKAGE", Context.PackageName);
            // NewTask lets the application context start the activity when no activity is in
            // front.
            intent.AddFlags(ActivityFlags.NewTask);
            Context.StartActivity(intent);
        }
    }
}
