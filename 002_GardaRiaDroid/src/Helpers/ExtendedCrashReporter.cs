using System;
using Firebase.Crashlytics;

namespace GardaRia.Droid.Helpers
{
    /// <summary>
    /// Non-fatal errors and breadcrumbs for Crashlytics, which sends them only while collection is
    /// enabled (DroidPrivacyState).
    /// </summary>
    public static class ExtendedCrashReporter
    {
        public static void Report(Exception exception)
        {
            FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(exception));
        }

        public static void Log(string message)
        {
            FirebaseCrashlytics.Instance.Log(message);
        }
    }
}
