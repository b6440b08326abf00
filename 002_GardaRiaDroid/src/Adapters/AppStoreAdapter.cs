using System.Threading.Tasks;
using Android.App;
using Android.Content;
using GardaRia.Adapters;
using MetroLog;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
    /// <summary>
    /// Opens the apps' Google Play listings; a review or an update is asked for on GardaRia's own
    /// listing. False when no store app handles the intent.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AppStoreAdapter : IAppStoreAdapter
    {
        readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<AppStoreAdapter>();

        /// <summary>
        /// Prefers the current activity and falls back to the application context when none is in
        /// front.
        /// </summary>
        private Context Context => Activity ?? Android.App.Application.Context;
        private Activity Activity => Platform.CurrentActivity;

        public Task<bool> OpenStoreListingAsync(IAppStoreAdapter.StoreApp app)
        {
            switch (app)
            {
                case IAppStoreAdapter.StoreApp.Instagram:
                    return OpenListingAsync("com.instagram.android");
                case IAppStoreAdapter.StoreApp.Facebook:
                    return OpenListingAsync("com.facebook.katana");
                default:
                    // Every other StoreApp value falls through to this app's own package.
                    return OpenListingAsync(Context.PackageName);
            }
        }

        public Task<bool> RequestAppReviewAsync()
        {
            return OpenListingAsync(Context.PackageName);
        }

        public Task<bool> RequestUpdateAsync()
        {
            return OpenListingAsync(Context.PackageName);
        }

        private Task<bool> OpenListingAsync(string packageName)
        {
            try
            {
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName));
                // NewTask is needed when Context is the application context rather than an
                // activity.
                intent.AddFlags(ActivityFlags.NewTask);
                Context.StartActivity(intent);
                return Task.FromResult(true);
            }
            catch (ActivityNotFoundException e)
            {
                _logger.Warn("Cannot open the store listing of " + packageName, e);
                return Task.FromResult(false);
            }
        }
    }
}
