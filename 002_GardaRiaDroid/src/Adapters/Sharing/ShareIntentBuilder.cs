/*
 * Builds one share Intent step by step and starts it through a chooser. WithActivity creates the
 * builder. Exactly one content call (WithUris, WithLocalImage, WithLocalImages, WithText or
 * WithData) then creates the intent, and a second content call throws InvalidOperationException.
 * WithPackageName limits an existing intent to a single app. Called first instead, it replaces the
 * intent with that package's launch intent. Launch requires an intent to exist and wraps it in a
 * chooser titled "Share to".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using AndroidX.Core.Content;
using GardaRia.Models.API;
using GardaRia.Models.Sharing;
using MetroLog;
using LocalImagePath = GardaRia.Models.Sharing.LocalImagePath;

namespace GardaRia.Droid.Adapters.Sharing
{
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class ShareIntentBuilder
    {
        private readonly Activity _activity;
        /// <summary>
        /// Stays null until a content call or WithPackageName creates it. Every content method
        /// checks this so that the builder is filled only once.
        /// </summary>
        private Intent _intent;
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ShareIntentBuilder>();

        private ShareIntentBuilder(Activity activity)
        {
            _activity = activity;
        }

        public static ShareIntentBuilder WithActivity(Activity activity)
        {
            return new ShareIntentBuilder(activity);
        }

        public ShareIntentBuilder WithLocalImage(LocalImagePath filePath)
        {
            return WithLocalImages(new[] { filePath });
        }

        public ShareIntentBuilder WithUris(
            IList<Models.PlatformLocalImagePath> uris)
        {
            if (_intent != null)
            {
                throw new InvalidOperationException("Intent is already initialized");
            }

            if (uris == null)
            {
                throw new ArgumentNullException(nameof(uris));
            }
            _logger.Debug($"WithUris; uris count = {uris.Count}");

            if (uris.Count == 1)
            {
                _intent = new Intent(Intent.ActionSend);

                if (uris[0].LocalImagePath.Type.IsVideo())
                {
                    _intent.SetType("video/*");
                }
                else if (uris[0].LocalImagePath.Type.IsImage())
                {
                    _intent.SetType("image/*");
                }

            _intent.PutExtra(Intent.ExtraStream, uris[0].GalleryUri);
            }
            else
            {
                _intent = new Intent(Intent.ActionSendMultiple);
                
                _intent.PutParcelableArrayListExtra(Intent.ExtraStream, 
                                                    uris.Select(
                                                            next => next.GalleryUri).ToArray());
                _intent.PutExtra(Intent.ExtraAllowMultiple, true);
                _intent.SetType("image/*");
            }


            // NEW_TASK is added on every path through this method, including the single-URI
            // branch.
            _intent.AddFlags(ActivityFlags.NewTask);
            
            return this;
        }

        public ShareIntentBuilder WithUris(IReadOnlyList<Android.Net.Uri> uris)
        {
            if (_intent != null)
            {
                throw new InvalidOperationException("Intent is already initialized");
            }

            if (uris == null)
            {
                throw new ArgumentNullException(nameof(uris));
            }
            _logger.Debug($"WithUris; uris count = {uris.Count}");
            if (uris.Count == 1)
            {
                _intent = new Intent(Intent.ActionSend);
                _intent.SetType("image/*");
                _intent.PutExtra(Intent.ExtraStream, uris[0]);
            }
            else
            {
                _intent = new Intent(Intent.ActionSendMultiple);
                _intent.PutParcelableArrayListExtra(
                    Intent.ExtraStream, uris.ToArray());
                _intent.PutExtra(Intent.ExtraAllowMultiple, true);
                _intent.SetType("image/*");
            }


            _intent.AddFlags(ActivityFlags.NewTask);
            return this;
        }

        /// <summary>
        /// Local file paths are turned into FileProvider content URIs before they go on the intent.
        /// Only the several-file branch adds the read-URI grant flag.
        /// </summary>
        public ShareIntentBuilder WithLocalImages(IReadOnlyList<LocalImagePath> filePaths)
        {
            if (_intent != null)
            {
                throw new InvalidOperationException("Intent is already initialized");
            }

            if (filePaths == null)
            {
                throw new ArgumentNullException(nameof(filePaths));
            }
            _logger.Debug($"WithLocalImages; filePaths count = {filePaths.Count}");
            if (filePaths.Count == 1)
            {
                _intent = new Intent(Intent.ActionSend);

                if (filePaths[0].Type.IsVideo())
                {
                    _intent.SetType("video/*");
                }
                else if (filePaths[0].Type.IsImage())
                {
                    _intent.SetType("image/*");
                }

                var uri = filePaths[0].Original;
                _intent.PutExtra(Intent.ExtraStream, GetUriForFile(_activity, uri));
            }
            else
            {
                _intent = new Intent(Intent.ActionSendMultiple);
                // FileProvider returns Android.Net.Uri, which is IParcelable, so OfType converts
                // each URI to the element type the parcelable list needs.
                var list = filePaths.Select(
                                        filePath => GetUriForFile(
                                            _activity, filePath.Original))
                                    .OfType<IParcelable>()
                                    .ToList();
                _intent.PutParcelableArrayListExtra(Intent.ExtraStream, list);
                _intent.PutExtra(Intent.ExtraAllowMultiple, true);
                _intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                _intent.SetType("image/*");
            }


            _intent.AddFlags(ActivityFlags.NewTask);
            return this;
        }

        public ShareIntentBuilder WithText(string message)
        {
            if (_intent != null)
            {
                throw new InvalidOperationException("Intent is already initialized");
            }

            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Text intents get no NEW_TASK flag, unlike the image builders.
            _intent = new Intent(Intent.ActionSend);
            _intent.SetType("text/plain");
            _intent.PutExtra(Intent.ExtraText, message);
            return this;
        }

        public ShareIntentBuilder WithData(Android.Net.Uri data)
        {
            if (_intent != null)
            {
                throw new InvalidOperationException("Intent is already initialized");
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Creates a VIEW intent for a deep link, used for Instagram's share URI. No MIME type
            // or flags are added.
            _intent = new Intent(Intent.ActionView);
            _intent.SetData(data);

            return this;
        }

        public ShareIntentBuilder WithPackageName(string packageName)
        {
            if (packageName == null)
            {
                throw new ArgumentNullException(nameof(packageName));
            }

            // With content already set, the package only restricts which app may take the intent.
            // Without content, the result is simply that app's launch intent.
            if (_intent != null)
            {
                _intent.SetPackage(packageName);
            }
            else
            {
                _intent = _activity.PackageManager.GetLaunchIntentForPackage(packageName);
                if (_intent == null)
                {
                    // GetLaunchIntentForPackage returns null when the package is missing or has no
                    // launcher entry, and that case is reported as ActivityNotFoundException so
                    // callers can treat it as "app not installed".
                    throw new ActivityNotFoundException(packageName);
                }
            }

            return this;
        }

        public void Launch()
        {
            if (_intent == null)
            {
                throw new InvalidOperationException("Intent is not initialized yet");
            }

            // The chooser wraps the intent, so the user picks the target even when a package has
            // been set.
            _activity.StartActivity(Intent.CreateChooser(_intent, "Share to"));
        }

        private Android.Net.Uri GetUriForFile(Context context, string filePath)
        {
            // The authority is the app's package name plus ".fileprovider". It must match a
            // FileProvider declared in the manifest, and the file must lie under one of its
            // configured paths, or FileProvider throws.
            return FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(filePath));
        }
    }
}
