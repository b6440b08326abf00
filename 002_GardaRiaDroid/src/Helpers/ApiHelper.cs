using Android.OS;

namespace GardaRia.Droid.Helpers
{
    /// <summary>
    /// What the running Android version offers, by API level.
    /// </summary>
    public static class ApiHelper
    {
        public static bool HasRuntimePermissions => Build.VERSION.SdkInt >= BuildVersionCodes.M;

        public static bool HasNewFromHtmlMethod => Build.VERSION.SdkInt >= BuildVersionCodes.N;

        public static bool HasNewShouldOverrideUrlLoadingMethod => Build.VERSION.SdkInt >= BuildVersionCodes.N;

        public static bool HasDynamicAppShortcuts => Build.VERSION.SdkInt >= BuildVersionCodes.NMr1;

        public static bool HasAutofillFramework => Build.VERSION.SdkInt >= BuildVersionCodes.O;

        public static bool HasScopedStorage => Build.VERSION.SdkInt >= BuildVersionCodes.Q;

        /// <summary>
        /// From Android 12 every PendingIntent must say whether it is mutable.
        /// </summary>
        public static bool HasPendingIntentRestrictions => Build.VERSION.SdkInt >= BuildVersionCodes.S;
    }
}
