using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using AndroidX.Core.App;
using GardaRia.Droid.Adapters;
using Java.Lang;

namespace GardaRia.Droid.Helpers
{
    /// <summary>
    /// Builds the push notifications, on the channels PushNotificationAdapter creates: the sound
    /// one, or the silent one when the message asks for no sound.
    /// </summary>
    public static class NotificationHelper
    {
        public static Notification CreateNotification(Context ctx, PendingIntent contentIntent, ICharSequence title, ICharSequence body, int? number, bool sound)
        {
            return CreateBuilder(ctx, contentIntent, title, body, number, sound)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(body))
                .Build();
        }

        /// <summary>
        /// Shows the image as the large icon and, expanded, as the big picture.
        /// </summary>
        public static Notification CreateNotification(Context ctx, PendingIntent contentIntent, Bitmap largeImage, ICharSequence title, ICharSequence body, int? number, bool sound)
        {
            return CreateBuilder(ctx, contentIntent, title, body, number, sound)
                .SetLargeIcon(largeImage)
                .SetStyle(new NotificationCompat.BigPictureStyle().BigPicture(largeImage))
                .Build();
        }

        private static NotificationCompat.Builder CreateBuilder(Context ctx, PendingIntent contentIntent, ICharSequence title, ICharSequence body, int? number, bool sound)
        {
            var builder = new NotificationCompat.Builder(ctx, sound ? PushNotificationAdapter.SoundChannelId : PushNotificationAdapter.SilentChannelId)
                .SetSmallIcon(Resource.Mipmap.icon_notification)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetContentIntent(contentIntent)
                .SetAutoCancel(true)
                .SetPriority(NotificationCompat.PriorityHigh);

            if (number.HasValue)
            {
                builder.SetNumber(number.Value);
            }

            // Before Android 8 the notification, not its channel, carries the sound.
            if (sound)
            {
                builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
            }

            return builder;
        }
    }
}
