/*
 * Copies text to the Android clipboard through the ClipboardManager system service, using the
 * current activity or else the application context; if the service cannot be obtained, the call
 * silently does nothing.
 */
using Android.Content;
using GardaRia.Adapters.Sharing;
using Xamarin.Essentials;

namespace GardaRia.Droid.Sharing
{
    public class ClipboardAdapter : IClipboardAdapter
    {
        private Context Context => Activity ?? Android.App.Application.Context;
        private Android.App.Activity Activity => Platform.CurrentActivity;

        public void CopyToClipboard(string text)
        {
            var clipboard = Context.GetSystemService(Context.ClipboardService) as ClipboardManager;

            if (clipboard != null)
            {
                clipboard.Text = text;
            }
        }
    }
}
