/*
 * Stores a tracking-consent flag under a lock and, on each set, passes the same value to Firebase
 * Crashlytics so crash collection follows it.
 */
using GardaRia.Adapters;
using Firebase.Crashlytics;

namespace GardaRia.Droid.Adapters;

[Xamarin.Forms.Internals.Preserve(AllMembers = true)]
public class DroidPrivacyState : IPrivacyState
{
    public bool TrackingAllowed
    {
        get
        {
            lock (_lock)
            {
                return _trackingAllowed;
            }
        }

        set
        {
            // Holding the lock across the Crashlytics call keeps concurrent setters from leaving
            // the flag and collection setting out of step.
            lock (_lock)
            {
                _trackingAllowed = value;

                var crashlytics = FirebaseCrashlytics.Instance;

                // If Instance is null, only the stored flag changes.
                crashlytics?.SetCrashlyticsCollectionEnabled(value);
            }
        }
    }

    readonly object _lock = new object();
    bool  _trackingAllowed;
}
