/*
 * Shares images to Instagram by saving them to the device gallery and then starting either the
 * main app or the Lite app through ShareIntentBuilder. Each share attempt checks which package is
 * installed by querying the package manager, and the main app is preferred when both are present.
 * ShareAsync picks the route: a single image is sent directly to the app, while several images go
 * through the gallery and a deep link. Activity-not-found errors become NoTargetApp and any other
 * exception becomes Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using GardaRia.Adapters;
using GardaRia.Adapters.Sharing;
using GardaRia.Droid.Helpers;
using GardaRia.Models.Sharing;
using MetroLog;
using Xamarin.Essentials.Interfaces;

namespace GardaRia.Droid.Adapters.Sharing
{
    public class InstagramAdapter : IManualSharingAdapter
    {
        private readonly IDeviceGalleryAdapter _deviceGalleryAdapter;
        private readonly IPermissions _permissions;
        private readonly IErrorMessageFactory _errorMessageFactory;

        /// <summary>
        /// Falls back to the application context when no activity is current.
        /// </summary>
        private Android.Content.Context Context => Activity ?? Android.App.Application.Context;
        private Android.App.Activity Activity => Xamarin.Essentials.Platform.CurrentActivity;
        private Android.Content.Context AppContext => Android.App.Application.Context;

        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<InstagramAdapter>();
        private const string InstagramMainPackageName = "com.instagram.android";
        private const string InstagramLitePackageName = "com.instagram.lite";

        public InstagramAdapter(IDeviceGalleryAdapter deviceGalleryAdapter,
                                IPermissions permissions,
                                IErrorMessageFactory errorMessageFactory)
        {
            _deviceGalleryAdapter = deviceGalleryAdapter;
            _permissions = permissions;
            _errorMessageFactory = errorMessageFactory;
        }

        /// <summary>
        /// Each probe runs again on every read, so the answer tracks installs and removals made
        /// while the app is running.
        /// </summary>
        public bool IsAppAvailable => IsMainAppAvailable || IsLiteAppAvailable;

        private bool IsMainAppAvailable
        {
            get
            {
                try
                {
                    // GetPackageInfo throws NameNotFoundException for a missing package, so
                    // reaching the next line means the package is installed.
                    AppContext.PackageManager.GetPackageInfo(InstagramMainPackageName, 0);
                    return true;
                }
                catch (Android.Content.PM.PackageManager.NameNotFoundException)
                {
                    return false;
                }
            }
        }

        private bool IsLiteAppAvailable
        {
            get
            {
                try
                {
                    AppContext.PackageManager.GetPackageInfo(InstagramLitePackageName, 0);
                    return true;
                }
                catch (Android.Content.PM.PackageManager.NameNotFoundException)
                {
                    return false;
                }
            }
        }

        public async Task<SharingPermissionResult> AskForPermissionsAsync(ManualNetworkSharingData data)
        {
            // Only shares that contain images need storage access. A null data object or a null
            // image list counts as zero images, and that case is OK with no prompt.
            if ((data?.Images?.Count ?? 0) > 0)
            {
                // On devices with scoped storage the gallery write happens without the runtime
                // storage permission, so the prompt is skipped.
                if (ApiHelper.HasScopedStorage)
                {
                    return SharingPermissionResult.OK();
                }

                var storageGranted = await _permissions.AskForStoragePermissionAsync();
                return storageGranted
                    ? SharingPermissionResult.OK()
                    : SharingPermissionResult.Failed("Storage Permission is required for Instagram posting.");
            }

            return SharingPermissionResult.OK();
        }

        public string GetTextForClipboard(ManualNetworkSharingData data)
        {
            // Leaves out a null or empty caption or URL, so a caption "Hi" with no URL gives just
            // "Hi", with no trailing newline.
            return string.Join(Environment.NewLine, new[] { data.Caption, data.Url }
                                 .Where(s => !string.IsNullOrEmpty(s)));
        }

        public bool ShouldDownloadImages(ManualNetworkSharingData data)
        {
            return true;
        }

        public async Task<NetworkSharingResult> ShareAsync(NativeSharingData data)
        {
            try
            {
                // Two or more paths take the gallery route. Otherwise only the first path is
                // shared directly.
                if (data.ImagePaths.Count > 1)
                {
                    return await ShareViaGalleryAsync(data.ImagePaths);
                }
                else
                {
                    return await ShareDirectlyAsync(data.ImagePaths[0]);
                }
            }
            catch (Android.Content.ActivityNotFoundException ex)
            {
                _logger.Warn("Instagram activity not found: " + ex.Message);
                ExtendedCrashReporter.Log("Instagram Not Installed: " + ex.Message);
                return NetworkSharingResult.NoTargetApp;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception while sharing an image", ex);
                ExtendedCrashReporter.Report(ex);
                return NetworkSharingResult.Failed(_errorMessageFactory.GetErrorMessage(ex));
            }
        }

        private async Task<NetworkSharingResult> ShareDirectlyAsync(LocalImagePath filePath)
        {
            _logger.Debug($"ShareDirectlyAsync; fileName = {filePath}");
            // The gallery copy gives the content URIs that the main app receives in the send
            // intent.
            var uris = await _deviceGalleryAdapter.SaveAsync(
                           new[] { filePath });
            if (IsMainAppAvailable)
            {
                ShareIntentBuilder.WithActivity(Activity)
                                  .WithUris(uris)
                                  .WithPackageName(InstagramMainPackageName)
                                  .Launch();

                return NetworkSharingResult.Success(null);
            }
            else if (IsLiteAppAvailable)
            {
                // The Lite app receives only its launch intent. The saved image is not attached
                // here.
                ShareIntentBuilder.WithActivity(Activity)
                                  .WithPackageName(InstagramLitePackageName)
                                  .Launch();

                return NetworkSharingResult.Success(null);
            }
            else
            {
                return NetworkSharingResult.NoTargetApp;
            }
        }

        private async Task<NetworkSharingResult> ShareViaGalleryAsync(IReadOnlyList<LocalImagePath> filePath)
        {
            _logger.Debug($"ShareViaGalleryAsync; fileNames = " + string.Join("; ", filePath));
            // The returned URIs are not used. The images reach Instagram only through the device
            // gallery.
            await _deviceGalleryAdapter.SaveAsync(filePath.ToArray());
            if (IsMainAppAvailable)
            {
                ShareIntentBuilder.WithActivity(Activity)
                                  .WithData(Android.Net.Uri.Parse("instagram://share"))
                                  .Launch();

                return NetworkSharingResult.Success(null);
            }

            if (IsLiteAppAvailable)
            {
                ShareIntentBuilder.WithActivity(Activity)
                                  .WithPackageName(InstagramLitePackageName)
                                  .Launch();

                return NetworkSharingResult.Success(null);
            }

            return NetworkSharingResult.NoTargetApp;
        }
    }
}
