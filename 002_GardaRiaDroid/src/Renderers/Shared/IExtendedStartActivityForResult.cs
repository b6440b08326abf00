/*
 * Lets a renderer start an activity and receive its result. Registering a callback returns an int
 * request code, which StartActivityForResult and UnregisterActivityResultCallback then take.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace GardaRia.Droid.Renderers.Shared
{
    public interface IExtendedStartActivityForResult
    {
        int RegisterActivityResultCallback(Action<Result, Intent> callback);

        void UnregisterActivityResultCallback(int requestCode);

        void StartActivityForResult(Intent intent, int requestCode, Bundle options = null);
    }
}
