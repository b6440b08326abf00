/*
 * Persisted user flags and counters plus an in-memory session code. SettingsAdapter implements
 * them over Xamarin.Essentials preferences.
 */
namespace GardaRia.Adapters
{
    public interface ISettingsAdapter
    {
        bool DoNotAskForPushPermissions { get; set; }
        bool UserAskedForPushPermissions { get; set; }
        bool UserNotifiedAboutInstagramClipboard { get; set; }
        bool UserNotifiedAboutFacebookClipboard { get; set; }
        string SessionCode { get; }
        /// <summary>
        /// Clears the session code, so the next read generates a new one.
        /// </summary>
        void ResetSessionCode();
        int AppOpenedCount { get; }
        void IncreaseAppOpenedCount();
        bool UserWasAskedForReview { get; set; }
        string UserAuthToken { get; set; }
        bool HasMigratedToWKWebView { get; set; }
        bool DoNotShowImageSavingAlert { get; set; }
        void ResetToDefaults();
    }
}
