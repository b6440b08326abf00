/*
 * Reads push fields out of a RemoteMessage for the messaging service. The getters look in the data
 * dictionary first and fall back to the notification payload, so a data key overrides the payload
 * even when its value is empty. HasImageUrl and HasTitle look only at data keys.
 */
using Firebase.Messaging;
using System.Linq;

namespace GardaRia.Droid.Adapters.Firebase.Messaging
{
    public static class RemoteMessageExtensions
    {
        private const string PostImageUrlDataKey = "postImageUrl";
        private const string GenericImageUrlDataKey = "imageUrl";
        private const string TitleDataKey = "title";
        private const string BodyDataKey = "body";
        private const string SoundDataKey = "sound";
        private const string TagDataKey = "tag";
        private const string ActionDataKey = "action";
        private const string NumberDataKey = "number";

        private const string DeleteNotificationDataValue = "delete_notification";

        public static bool HasImageUrl(this RemoteMessage message)
        {
            var hasNoDataKeys = message.Data?.Keys == null;

            if (hasNoDataKeys)
            {
                return false;
            }

            return message.Data.Keys.Contains(PostImageUrlDataKey) || message.Data.Keys.Contains(GenericImageUrlDataKey);
        }

        public static string GetImageUrl(this RemoteMessage message)
        {
            if (message.Data == null)
            {
                return null;
            }

            // postImageUrl wins over imageUrl when both are present.
            if (message.Data.TryGetValue(PostImageUrlDataKey, out var imageUrl))
            {
                return imageUrl;
            }

            if (message.Data.TryGetValue(GenericImageUrlDataKey, out var genericImageUrl))
            {
                return genericImageUrl;
            }

            return null;
        }

        public static bool HasTitle(this RemoteMessage message)
        {
            var hasNoDataKeys = message.Data?.Keys == null;

            if (hasNoDataKeys)
            {
                return false;
            }

            return message.Data.Keys.Contains(TitleDataKey);
        }

        public static string GetTitle(this RemoteMessage message)
        {
            string title = null;
            // When Data is null, the null-conditional yields null and ?? turns it into false, so
            // the notification title is used.
            var foundInData = message.Data?.TryGetValue(TitleDataKey, out title) ?? false;

            return foundInData ? title : message.GetNotification()?.Title;
        }

        public static string GetBody(this RemoteMessage message)
        {
            string body = string.Empty;
            var foundInData = message.Data?.TryGetValue(BodyDataKey, out body) ?? false;

            return foundInData ? body : message.GetNotification()?.Body;
        }

        public static bool HasSound(this RemoteMessage message)
        {
            string sound = string.Empty;
            var foundInData = message.Data?.TryGetValue(SoundDataKey, out sound) ?? false;

            // A data sound key counts only when it is non-empty; for example, sound="" means
            // silent even if the payload names a sound. Without the key, any payload sound turns
            // sound on.
            return foundInData
                ? !string.IsNullOrEmpty(sound)
                : message.GetNotification()?.Sound != null;
        }

        public static int GetNotificationId(this RemoteMessage message)
        {
            // A missing tag gets a random GUID hash, so such notifications get a fresh id every
            // time. A present tag maps to the same id each time within the process.
            return (message.GetTag() ?? System.Guid.NewGuid().ToString()).GetHashCode();
        }

        public static string GetTag(this RemoteMessage message)
        {
            string tag = string.Empty;
            var foundInData = message.Data?.TryGetValue(TagDataKey, out tag) ?? false;

            // An empty data tag is returned as it is instead of falling back, and
            // GetNotificationId then hashes the empty string.
            return foundInData ? tag : message.GetNotification()?.Tag;
        }

        public static bool IsRemoveNotification(this RemoteMessage message)
        {
            string action = string.Empty;
            var foundInData = message.Data?.TryGetValue(ActionDataKey, out action) ?? false;

            // True only for the exact, case-sensitive value delete_notification.
            return foundInData && action == DeleteNotificationDataValue;
        }

        public static int? GetNumberCount(this RemoteMessage message)
        {
            // A missing or non-numeric number gives null; for example "5" gives 5 and "five" gives
            // null.
            if (message.Data.TryGetValue(NumberDataKey, out string numberText) && int.TryParse(numberText, out int number))
            {
                return number;
            }

            return null;
        }
    }
}
