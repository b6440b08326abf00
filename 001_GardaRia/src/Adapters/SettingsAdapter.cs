/*
 * Implements the settings interface over a Xamarin.Essentials preferences store, with each
 * property reading and writing one versioned key that has its own default. The session code is the
 * exception: it lives only in memory, is generated lazily from random characters and is rebuilt
 * after ResetSessionCode. ResetToDefaults restores only a subset of the stored values.
 */
using System.Linq;

namespace GardaRia.Adapters
{
    public class SettingsAdapter: ISettingsAdapter
    {
        #region Keys

        /// <summary>
        /// The version prefixes such as v1 and v2 are part of the stored key names. If a key string
        /// changes, its getter falls back to the default, because values saved under the old key
        /// are no longer read.
        /// </summary>
        private const string DoNotAskForPushPermissionsKey = "v1.do_not_ask_for_push_permissions";
        private readonly bool DoNotAskForPushPermissionsDefault = false;

        private const string UserAskedForPushPermissionsKey = "v1.user_asked_for_push_permissions";
        private readonly bool UserAskedForPushPermissionsDefault = false;

        private const string UserNotifiedAboutFacebookClipboardKey = "v1.user_notified_about_clipboard_facebook";
        private readonly bool UserNotifiedAboutFacebookClipboardDefault = false;

        private const string UserNotifiedAboutInstagramClipboardKey = "v1.user_notified_about_clipboard";
        private readonly bool UserNotifiedAboutInstagramClipboardDefault = false;

        private const string UserNotifiedAboutInstagramMultiPostKey = "v2.user_notified_about_multipost";
        private readonly bool UserNotifiedAboutInstagramMultiPostDefault = false;

        /// <summary>
        /// Session code characters are lowercase letters and digits, 36 in total.
        /// </summary>
        private const string SessionCodeAllowedChars = "abcdefghijklmnopqrstuvxwyz0123456789";
        private const int SessionCodeLength = 6;

        private const string AppOpenedCountKey = "v1.app_opened_count";
        private const int AppOpenedCountDefault = 0;

        private const string UserWasAskedForReviewKey = "v1.asked_for_review";
        private const bool UserWasAskedForReviewDefault = false;

        private const string UserAuthTokenKey = "v1.user_auth_token";
        /// <summary>
        /// The string defaults are null, so the token getters return null when nothing is stored.
        /// </summary>
        private const string UserAuthTokenDefault = default;

        private const string HasMigratedToWKWebViewKey = "v1.has_migrated_to_wkwebview";
        private const bool HasMigratedToWKWebViewDefault = false;

        private const string InitialApiAuthTokenKey = "v1.api_auth_token";
        private const string InitialApiAuthTokenDefault = default;

        private const string DoNotShowImageSavingAlertKey = "v1.do_not_show_image_saving_alert";
        private const bool DoNotShowImageSavingAlertDefault = false;
        #endregion

        private Xamarin.Essentials.Interfaces.IPreferences AppSettings { get; }

        /// <summary>
        /// Null means no code has been generated yet for this instance. The code is never
        /// persisted.
        /// </summary>
        private string? _sessionCode = null;

        /// <summary>
        /// A single Random instance is reused for every session code character.
        /// </summary>
        private System.Random Random { get; } = new System.Random();

        public SettingsAdapter(Xamarin.Essentials.Interfaces.IPreferences preferences)
        {
            AppSettings = preferences;
        }

        public bool DoNotAskForPushPermissions
        {
            // Get returns the default when the key has never been stored.
            get => AppSettings.Get(DoNotAskForPushPermissionsKey, DoNotAskForPushPermissionsDefault);
            set => AppSettings.Set(DoNotAskForPushPermissionsKey, value);
        }

        public bool UserAskedForPushPermissions
        {
            get => AppSettings.Get(UserAskedForPushPermissionsKey, UserAskedForPushPermissionsDefault);
            set => AppSettings.Set(UserAskedForPushPermissionsKey, value);
        }

        public bool UserNotifiedAboutInstagramClipboard
        {
            get => AppSettings.Get(UserNotifiedAboutInstagramClipboardKey, UserNotifiedAboutInstagramClipboardDefault);
            set => AppSettings.Set(UserNotifiedAboutInstagramClipboardKey, value);
        }

        public bool UserNotifiedAboutFacebookClipboard
        {
            get => AppSettings.Get(UserNotifiedAboutFacebookClipboardKey, UserNotifiedAboutFacebookClipboardDefault);
            set => AppSettings.Set(UserNotifiedAboutFacebookClipboardKey, value);
        }

        public string SessionCode
        {
            get
            {
                if (_sessionCode == null)
                {
                    // Repeat yields the allowed-character string six times, and each copy
                    // contributes one character at a random index from 0 to 35. For example,
                    // indices 0, 26, 1, 27, 2, 28 give "a0b1c2".
                    _sessionCode = new string(Enumerable.Repeat(SessionCodeAllowedChars, SessionCodeLength)
                                                       .Select(s => s[Random.Next(s.Length)])
                                                       .ToArray());
                }
                return _sessionCode;
            }
        }

        public void ResetSessionCode() => _sessionCode = null;

        /// <summary>
        /// This property is read-only; the count changes only through IncreaseAppOpenedCount.
        /// </summary>
        public int AppOpenedCount
        {
            get => AppSettings.Get(AppOpenedCountKey, AppOpenedCountDefault);
        }

        /// <summary>
        /// The stored count is read and then written back plus one, so a stored 4 becomes 5. On
        /// first run, the default 0 gives 1.
        /// </summary>
        public void IncreaseAppOpenedCount() => AppSettings.Set(AppOpenedCountKey, AppOpenedCount + 1);

        public bool UserWasAskedForReview
        {
            get => AppSettings.Get(UserWasAskedForReviewKey, UserWasAskedForReviewDefault);
            set => AppSettings.Set(UserWasAskedForReviewKey, value);
        }

        public string UserAuthToken
        {
            get => AppSettings.Get(UserAuthTokenKey, UserAuthTokenDefault);
            set => AppSettings.Set(UserAuthTokenKey, value);
        }

        // Used to migrate the internal webviews to use WKWebView
        public bool HasMigratedToWKWebView
        {
            get => AppSettings.Get(HasMigratedToWKWebViewKey, HasMigratedToWKWebViewDefault);
            set => AppSettings.Set(HasMigratedToWKWebViewKey, value);
        }

        /// <summary>
        /// This property is private, so outside code cannot read it, and ResetToDefaults sets it
        /// back to null.
        /// </summary>
        private string InitialApiAuthToken
        {
            get => AppSettings.Get(InitialApiAuthTokenKey, InitialApiAuthTokenDefault);
            set => AppSettings.Set(InitialApiAuthTokenKey, value);
        }

        public bool DoNotShowImageSavingAlert
        {
            get => AppSettings.Get(DoNotShowImageSavingAlertKey, DoNotShowImageSavingAlertDefault);
            set => AppSettings.Set(DoNotShowImageSavingAlertKey, value);
        }

        /// <summary>
        /// Resets exactly four values. UserAuthToken, AppOpenedCount, UserWasAskedForReview,
        /// HasMigratedToWKWebView, the clipboard flags and the session code keep their current
        /// values. Defaults are written as explicit values instead of removing the keys.
        /// </summary>
        public void ResetToDefaults()
        {
            DoNotAskForPushPermissions = DoNotAskForPushPermissionsDefault;
            UserAskedForPushPermissions = UserAskedForPushPermissionsDefault;
            InitialApiAuthToken = InitialApiAuthTokenDefault;
            DoNotShowImageSavingAlert = DoNotShowImageSavingAlertDefault;
        }
    }
}
