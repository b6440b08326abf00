/*
 * Sends text, email and single images to other apps through share intents, saves to and clears the
 * device gallery, and opens gallery items and URLs. Gallery work is handed to the injected
 * IDeviceGalleryAdapter; the other calls build an intent with ShareIntentBuilder, launch it
 * synchronously and return a completed task. Most methods log exceptions and turn them into false
 * or a failed result, while AskForGalleryPermission, OpenGalleryItemAsync and LaunchUrlAsync pass
 * exceptions through.
 */
using Android.Content;
using GardaRia.Adapters;
using GardaRia.Adapters.Sharing;
using GardaRia.Droid.Helpers;
using GardaRia.Models.Sharing;
using MetroLog;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Xamarin.Essentials;
using Android.Net;

namespace GardaRia.Droid.Adapters.Sharing
{
	[Xamarin.Forms.Internals.Preserve(AllMembers = true)]
	public class SystemSharingAdapter : ISystemSharingAdapter
	{
		readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<SystemSharingAdapter>();

		private readonly IDeviceGalleryAdapter _deviceGalleryAdapter;
        private Context Context => Activity ?? Android.App.Application.Context;
        private Activity Activity => Platform.CurrentActivity;

        private readonly IPermissions _permissions;
        private readonly IErrorMessageFactory _errorMessageFactory;

        public SystemSharingAdapter(
            IDeviceGalleryAdapter deviceGalleryAdapter,
            IPermissions permissions,
            IErrorMessageFactory errorMessageFactory)
        {
			_deviceGalleryAdapter = deviceGalleryAdapter;
            _permissions = permissions;
            _errorMessageFactory = errorMessageFactory;
        }

        public Task<bool> ShareEmailAsync(string to, string subject, string body)
        {
            bool success = false;
            try
            {
                // Subject and body are escaped, so characters such as '&' or '?' in them stay text.
                var mailtoUri = Android.Net.Uri.Parse(string.Format("mailto:{0}?subject={1}&body={2}", to, System.Uri.EscapeDataString(subject ?? string.Empty), System.Uri.EscapeDataString(body ?? string.Empty)));
                // The recipient goes into the URI unescaped, and a null subject or body becomes
                // empty. Success only means that the launch did not throw.
                ShareIntentBuilder
                    .WithActivity(Activity)
                    .WithData(mailtoUri)
                    .Launch();

                success = true;
            }
            catch (Exception e)
            {
                _logger.Error("Error in Email sharing", e);
                success = false;
            }

            return Task.FromResult(success);
        }

        public Task<bool> ShareTextAsync(string message)
        {
            _logger.Debug("ShareTextAsync; message = " + message);
            try
            {
                ShareIntentBuilder
                    .WithActivity(Activity)
                    .WithText(message)
                    .Launch();

                // True means the share intent was launched; it says nothing about what the user
                // then does.
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                _logger.Error("Cannot share message \"" + message + "\"", e);
                return Task.FromResult(false);
            }
        }

        public Task<NetworkSharingResult> ShareImageAsync(LocalImagePath filePath)
        {
            _logger.Debug($"ShareImageAsync; filePath = {filePath}");
            try
            {
                ShareIntentBuilder
                    .WithActivity(Activity)
                    .WithLocalImage(filePath)
                    .Launch();

                return Task.FromResult(NetworkSharingResult.Success());
            }
            catch (Exception e)
            {
                _logger.Error("Cannot share the image", e);
                return Task.FromResult(NetworkSharingResult.Failed(_errorMessageFactory.GetErrorMessage(e)));
            }
        }

        public async Task<bool> DeleteAllSharedAsync()
        {
            _logger.Debug("Deleting all gallery items...");
            try
			{
				// Errors from the gallery adapter, including a faulted task, become false here.
				return await _deviceGalleryAdapter.DeleteAllAsync();
            }
			catch (Exception e)
			{
                _logger.Error("DeleteAllSharedAsync failed", e);
                return false;
            }
        }

        public async Task<GallerySavingResult> SaveImageAsync(LocalImagePath filePath)
        {
            _logger.Debug($"ShareViaGalleryAsync; filePath = {filePath}");
            try
            {
                // The single path is wrapped in an array, and only the first returned URI is used,
                // as a string.
                var savedPaths = await _deviceGalleryAdapter.SaveAsync(new[] { filePath });

                if (savedPaths is not null && savedPaths.Any())
                {
                    return new GallerySavingResult(savedPaths.First().GalleryUri.ToString());
                }

                // A null or empty list yields a result with no URI and this error message.
                return new GallerySavingResult(null, "Failed to write the media into the Gallary app");
            }
            catch (Exception e)
            {
                _logger.Error("SaveImageAsync failed", e);
                return new GallerySavingResult(null, "Error while saving the media: " + e.Message);
            }
        }

        public async Task<SharingPermissionResult> AskForGalleryPermission()
        {
            // With scoped storage no runtime storage permission is requested; on older versions
            // the user is asked, and a refusal fails with this message.
            if (ApiHelper.HasScopedStorage)
            {
                return SharingPermissionResult.OK();
            }

            var result = await _permissions.AskForStoragePermissionAsync();

            return result ? SharingPermissionResult.OK() :
                SharingPermissionResult.Failed("Storage Permission is required for Instagram posting.");
        }

        public Task OpenGalleryItemAsync(string itemId)
        {
            // itemId is parsed as a URI, such as the string SaveImageAsync returns, and launched
            // as intent data; a parse or launch error reaches the caller.
            ShareIntentBuilder
                .WithActivity(Activity)
                .WithData(Android.Net.Uri.Parse(itemId))
                .Launch();

            return Task.CompletedTask;
        }

        public Task<bool> LaunchUrlAsync(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            // Starting an activity from the application context rather than an activity needs
            // NewTask; ClearTop also clears activities above an existing instance of the target in
            // its task.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);

            Platform.AppContext.StartActivity(intent);

            // The result is true whenever StartActivity returns; an exception from it reaches the
            // caller.
            return Task.FromResult(true);
        }
    }
}
