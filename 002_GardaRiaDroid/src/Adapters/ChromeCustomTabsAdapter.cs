/*
 * Opens web pages in a Chrome Custom Tab tinted with the app's splash background colour, either
 * fire-and-forget or with a callback. The callback variant starts the tab through
 * StartActivityForResult with a fixed request code and keeps the action in one field.
 * HandleActivityResult matches that code, runs the stored action and clears the field, so only one
 * callback-tracked tab can be pending at a time.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using AndroidX.Browser.CustomTabs;
using AndroidX.Core.Content;
using GardaRia.Adapters;
using GardaRia.Droid.Helpers;
using GardaRia.Droid.Services;
using MetroLog;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Platform = Xamarin.Essentials.Platform;

namespace GardaRia.Droid.Adapters
{
	public class ChromeCustomTabsAdapter : IWebBrowserAdapter
	{
		/// <summary>
		/// Request code that ties the activity result back to this adapter; HandleActivityResult
		/// returns false for any other code.
		/// </summary>
		private const int ChromeCustomTabsRequestCode = 2631;

	    Activity Activity => Platform.CurrentActivity;

		private int TabColor => ContextCompat.GetColor(Activity, Resource.Color.splash_background);
	    private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ChromeCustomTabsAdapter>();

		private Action _currentCallback;

		public ChromeCustomTabsAdapter()
		{
		}

		public Task OpenUrlAsync(string url)
		{
			var intentBuilder = new CustomTabsIntent.Builder();
			intentBuilder.SetToolbarColor(TabColor);

			var intent = intentBuilder.Build();
			intent.LaunchUrl(Activity, Android.Net.Uri.Parse(url));

			return Task.CompletedTask;
		}

		public Task OpenUrlAsync(string url, Action action)
		{
			// A second call made before HandleActivityResult clears the field throws rather than
			// replacing the pending callback.
			if (_currentCallback != null)
			{
				throw new InvalidOperationException(
					"You can't start two Chrome instances at the same time");
			}

			_currentCallback = action;

			var intentBuilder = new CustomTabsIntent.Builder();
			intentBuilder.SetToolbarColor(TabColor);

			var intent = intentBuilder.Build();
			intent.Intent.SetData(Android.Net.Uri.Parse(url));
			Activity.StartActivityForResult(intent.Intent, ChromeCustomTabsRequestCode);

			return Task.CompletedTask;
		}
        
		public bool HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode != ChromeCustomTabsRequestCode)
			{
				_logger.Debug("HandleActivityResult: wrong request code, ignoring");
				return false;
			}

			_currentCallback?.Invoke();
			_currentCallback = null;

		    return true;
		}
	}
}
