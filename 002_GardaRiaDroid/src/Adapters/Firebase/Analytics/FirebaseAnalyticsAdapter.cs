/*
 * Forwards analytics events to Firebase Analytics, converting the parameter dictionary into an
 * Android Bundle of the value types it accepts. The Firebase instance is taken from
 * MainApplication on first use and cached after that.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using GardaRia.Adapters;
using Firebase.Analytics;
using Java.Interop;

namespace GardaRia.Droid.Adapters.Firebase.Analytics
{
    public class FirebaseAnalyticsAdapter : IAnalyticsAdapter
    {
        private FirebaseAnalytics _firebaseAnalyticsInstance;

        FirebaseAnalytics FirebaseAnalytics => _firebaseAnalyticsInstance ?? (_firebaseAnalyticsInstance = MainApplication.GetApplication(Android.App.Application.Context).FirebaseAnalytics);


        public void Log(string @event, Dictionary<string, object> parameters)
        {
            // Stays null when parameters are null or empty, so the event is logged with no
            // parameters.
            Bundle gaParameters = null;

            if (parameters != null && parameters.Any())
            {
                gaParameters = new Bundle();

                foreach (var param in parameters)
                {
                    // Only string, int, double and bool values are copied, and anything else is
                    // dropped without notice; for example {"count": 3, "size": 3L} sends only
                    // count, because a boxed long is not an int.
                    if (param.Value is string)
                    {
                        gaParameters.PutString(param.Key, (string) param.Value);
                    }
                    else if (param.Value is int)
                    {
                        gaParameters.PutInt(param.Key, (int) param.Value);
                    }
                    else if (param.Value is double)
                    {
                        gaParameters.PutDouble(param.Key, (double) param.Value);
                    }
                    else if (param.Value is bool)
                    {
                        gaParameters.PutBoolean(param.Key, (bool) param.Value);
                    }
                }
            }

            FirebaseAnalytics.LogEvent(@event, gaParameters);
        }
    }
}
