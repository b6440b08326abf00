/*
 * Shares a caption, a link or local images to an installed Facebook app by launching a share
 * intent aimed at its package. FacebookPackageName probes a fixed list of package names on each
 * read, and both IsAppAvailable and ShareAsync go through it. The manual-sharing hooks ask nothing
 * of the user: permission is granted at once, the caption goes to the clipboard and images are
 * always downloaded. ShareAsync works synchronously and wraps its outcome in a completed task.
 */
using GardaRia.Adapters;
using GardaRia.Adapters.Sharing;
using GardaRia.Droid.Helpers;
using GardaRia.Models.Sharing;
using Android.Content;
using Android.Content.PM;
using MetroLog;
using Xamarin.Forms;
using System.Threading.Tasks;
using System;
using Android.App;
using Xamarin.Essentials;

namespace GardaRia.Droid.Adapters.Sharing
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class FacebookAdapter : IManualSharingAdapter
    {
        readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<FacebookAdapter>();

        private readonly IErrorMessageFactory _errorMessageFactory;

        /// <summary>
        /// Uses the current activity when there is one, and otherwise the application context.
        /// </summary>
        private Context Context => Activity ?? Android.App.Application.Context;
        private Activity Activity => Platform.CurrentActivity;

        /// <summary>
        /// The order matters, because the first installed package in this list is the one shared
        /// to.
        /// </summary>
        private readonly string[] _facebookPackages = new[]
        {
            "com.facebook.katana", // Main application
            "com.facebook.lite", // Lite application
        };

        public FacebookAdapter(IErrorMessageFactory errorMessageFactory)
        {
            _errorMessageFactory = errorMessageFactory;
        }

        public bool IsAppAvailable => FacebookPackageName != null;

        public Task<SharingPermissionResult> AskForPermissionsAsync(ManualNetworkSharingData data)
        {
            return Task.FromResult(SharingPermissionResult.OK());
        }

        public string GetTextForClipboard(ManualNetworkSharingData data)
        {
            return data.Caption;
        }

        public bool ShouldDownloadImages(ManualNetworkSharingData data)
        {
            return true;
        }

        public Task<NetworkSharingResult> ShareAsync(NativeSharingData data)
        {
            _logger.Debug("ShareAsync: " + data?.Caption);

            NetworkSharingResult result;
            try
            {
                // Content is chosen in this order: a non-null Url is shared as text on its own;
                // otherwise the caption is shared when there are no images, and ImagePaths when
                // there are any. The count comes from ImageUrls, while the files sent are
                // ImagePaths.
                int imagesCount = data?.ImageUrls?.Count ?? 0;

                if (data.Url is null)
                {
                    if(imagesCount == 0)
                    {
                        ShareIntentBuilder
                        .WithActivity(Activity)
                        .WithText(data.Caption)
                        .WithPackageName(FacebookPackageName)
                        .Launch();
                    }
                    else
                    {
                        ShareIntentBuilder
                        .WithActivity(Activity)
                        .WithLocalImages(data.ImagePaths)
                        .WithPackageName(FacebookPackageName)
                        .Launch();
                    }
                }
                else
                {
                    ShareIntentBuilder
                        .WithActivity(Activity)
                        .WithText(data.Url)
                        .WithPackageName(FacebookPackageName)
                        .Launch();
                }

                // Success means the intent was launched, not that a post was made.
                result = NetworkSharingResult.Success();
            }
            catch (Exception e)
            {
                _logger.Error("Exception while posting to Facebook", e);
                ExtendedCrashReporter.Report(e);
                // Any exception, including one from a null data reaching data.Url, becomes a
                // Failed result with a message from the error factory.
                result = NetworkSharingResult.Failed(_errorMessageFactory.GetErrorMessage(e));
            }

            return Task.FromResult(result);
        }

        private string FacebookPackageName
        {
            get
            {
                var pm = Context.PackageManager;
                foreach (var possibleName in _facebookPackages)
                {
                    try
                    {
                        // GetPackageInfo throws NameNotFoundException for a package that is not
                        // installed, so the catch moves on to the next candidate; null means no
                        // listed package is installed.
                        pm.GetPackageInfo(possibleName, PackageInfoFlags.MetaData);
                        return possibleName;
                    }
                    catch (PackageManager.NameNotFoundException)
                    {
                    }
                }

                return null;
            }
        }
    }
}
