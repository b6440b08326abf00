/*
 * Wraps the cross-platform key-value settings store behind static properties. Each property reads
 * its own key through GetValueOrDefault with a matching default and writes through
 * AddOrUpdateValue, so a key that was never set reads as its default. The session code is the one
 * value kept only in memory: it is generated on first read and lasts until ResetSessionCode clears
 * it. ResetToDefaults rewrites four stored values and leaves the other keys as they are.
 */
using System;
using System.Linq;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace GardaRia.Helpers
{
  public static class Settings
  {
        const string DoNotAskForPushPermissionsKey = "v1.do_not_ask_for_push_permissions";
        static readonly bool DoNotAskForPushPermissionsDefault = false;

        const string UserAskedForPushPermissionsKey = "v1.user_asked_for_push_permissions";
        static readonly bool UserAskedForPushPermissionsDefault = false;

        const string UserNotifiedAboutFacebookClipboardKey = "v1.user_notified_about_clipboard_facebook";
        static readonly bool UserNotifiedAboutFacebookClipboardDefault = false;

        const string UserNotifiedAboutInstagramClipboardKey = "v1.user_notified_about_clipboard";
        static readonly bool UserNotifiedAboutInstagramClipboardDefault = false;

        const string UserNotifiedAboutInstagramMultiPostKey = "v2.user_notified_about_multipost";
        static readonly bool UserNotifiedAboutInstagramMultiPostDefault = false;

        /// <summary>
        /// Holds the 26 lowercase letters and the 10 digits, 36 characters in all, so a
        /// six-character code has 36^6 = 2,176,782,336 possible values.
        /// </summary>
        const string SessionCodeAllowedChars = "abcdefghijklmnopqrstuvxwyz0123456789";
        const int SessionCodeLength = 6;
        /// <summary>
        /// Null means no code exists yet. The value is never written to the settings store, so it
        /// starts out null again in each new process.
        /// </summary>
        static string _sessionCode;

        const string AppOpenedCountKey = "v1.app_opened_count";
        const int AppOpenedCountDefault = 0;

        const string UserWasAskedForReviewKey = "v1.asked_for_review";
        const bool UserWasAskedForReviewDefault = false;

        const string UserAuthTokenKey = "v1.user_auth_token";
        /// <summary>
        /// Because the default is null, UserAuthToken returns null until a token has been stored.
        /// </summary>
        const string UserAuthTokenDefault = null;

        const string HasMigratedToWKWebViewKey = "v1.has_migrated_to_wkwebview";
        const bool HasMigratedToWKWebViewDefault = false;

        const string InitialApiAuthTokenKey = "v1.api_auth_token";
        const string InitialApiAuthTokenDefault = null;

        const string DoNotShowImageSavingAlertKey = "v1.do_not_show_image_saving_alert";
        const bool DoNotShowImageSavingAlertDefault = false;

        /// <summary>
        /// Resolved again on every access rather than cached in a field.
        /// </summary>
        static ISettings AppSettings => CrossSettings.Current;

        public static bool DoNotAskForPushPermissions
        {
            get => AppSettings.GetValueOrDefault(DoNotAskForPushPermissionsKey, DoNotAskForPushPermissionsDefault);
            set => AppSettings.AddOrUpdateValue(DoNotAskForPushPermissionsKey, value);
        }

        public static bool UserAskedForPushPermissions
        {
            get => AppSettings.GetValueOrDefault(UserAskedForPushPermissionsKey, UserAskedForPushPermissionsDefault);
            set => AppSettings.AddOrUpdateValue(UserAskedForPushPermissionsKey, value);
        }

        public static bool UserNotifiedAboutInstagramClipboard
        {
            get => AppSettings.GetValueOrDefault(UserNotifiedAboutInstagramClipboardKey, UserNotifiedAboutInstagramClipboardDefault);
            set => AppSettings.AddOrUpdateValue(UserNotifiedAboutInstagramClipboardKey, value);
        }

        public static bool UserNotifiedAboutFacebookClipboard
        {
            get => AppSettings.GetValueOrDefault(UserNotifiedAboutFacebookClipboardKey, UserNotifiedAboutFacebookClipboardDefault);
            set => AppSettings.AddOrUpdateValue(UserNotifiedAboutFacebookClipboardKey, value);
        }

        public static string SessionCode
        {
            get
            {
                if (_sessionCode == null)
                {
                    // Repeats the allowed-characters string six times and picks one random index
                    // into each copy. Each character is drawn on its own, so repeats are possible,
                    // as in "a0a0zz".
                    _sessionCode = new string(Enumerable.Repeat(SessionCodeAllowedChars, SessionCodeLength).Select(s => s[Random.Next(s.Length)]).ToArray());
                }

                return _sessionCode;
            }
        }

        public static void ResetSessionCode()
        {
            // The next read of SessionCode generates a fresh code.
            _sessionCode = null;
        }

        /// <summary>
        /// Writes the defaults back for the two push-permission flags, the private API token and
        /// the image-saving alert flag. The clipboard, multi-post, review, open-count, user-token
        /// and WKWebView values keep whatever was stored.
        /// </summary>
        public static void ResetToDefaults()
        {
            DoNotAskForPushPermissions = DoNotAskForPushPermissionsDefault;
            UserAskedForPushPermissions = UserAskedForPushPermissionsDefault;
            InitialApiAuthToken = InitialApiAuthTokenDefault;
            DoNotShowImageSavingAlert = DoNotShowImageSavingAlertDefault;
        }

        public static int AppOpenedCount => AppSettings.GetValueOrDefault(AppOpenedCountKey, AppOpenedCountDefault);

        /// <summary>
        /// Reads the current count and stores that count plus one. With no stored value the default
        /// 0 becomes 1, and a stored 3 becomes 4.
        /// </summary>
        public static void IncreaseAppOpenedCount() =>
            AppSettings.AddOrUpdateValue(AppOpenedCountKey, AppOpenedCount + 1);

        public static bool UserWasAskedForReview
        {
            get => AppSettings.GetValueOrDefault(UserWasAskedForReviewKey, UserWasAskedForReviewDefault);
            set => AppSettings.AddOrUpdateValue(UserWasAskedForReviewKey, value);
        }

        public static string UserAuthToken
        {
            get => AppSettings.GetValueOrDefault(UserAuthTokenKey, UserAuthTokenDefault);
            set => AppSettings.AddOrUpdateValue(UserAuthTokenKey, value);
        }

        public static bool HasMigratedToWKWebView
        {
            get => AppSettings.GetValueOrDefault(HasMigratedToWKWebViewKey, HasMigratedToWKWebViewDefault);
            set => AppSettings.AddOrUpdateValue(HasMigratedToWKWebViewKey, value);
        }

        /// <summary>
        /// Private, so outside code can neither read nor set it. Within this class only
        /// ResetToDefaults touches it, setting it back to null.
        /// </summary>
        static string InitialApiAuthToken
        {
            get => AppSettings.GetValueOrDefault(InitialApiAuthTokenKey, InitialApiAuthTokenDefault);
            set => AppSettings.AddOrUpdateValue(InitialApiAuthTokenKey, value);
        }

        public static bool DoNotShowImageSavingAlert
        {
            get => AppSettings.GetValueOrDefault(DoNotShowImageSavingAlertKey, DoNotShowImageSavingAlertDefault);
            set => AppSettings.AddOrUpdateValue(DoNotShowImageSavingAlertKey, value);
        }

        /// <summary>
        /// A single instance created once and shared by every session code generation.
        /// </summary>
        static Random Random { get; } = new Random();
    }
}
