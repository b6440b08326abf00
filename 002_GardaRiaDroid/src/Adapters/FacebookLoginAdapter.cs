/*
 * Wraps the Facebook SDK's callback-based login in a Task. LogInAsync registers a one-off callback
 * with the current MainActivity's callback manager and starts the login. The task completes with a
 * token on success, null on cancel, or the SDK's exception on error. Each outcome unregisters the
 * callback before completing the task.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using GardaRia.Adapters;
using GardaRia.Droid.Helpers;
using GardaRia.Droid.Models;
using GardaRia.Models;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Forms.Internals;
using Platform = Xamarin.Essentials.Platform;

namespace GardaRia.Droid.Adapters
{
	[Preserve(AllMembers = true)]
	public class FacebookLoginAdapter : IFacebookLoginAdapter
	{
		private Context Context => Activity ?? Android.App.Application.Context;
		Activity Activity => Platform.CurrentActivity;
		
		private ICallbackManager CallbackManager => ((MainActivity) Activity).CallbackManager;

		public Task<IFacebookToken> LogInAsync(string[] permissions)
		{
			var tcs = new TaskCompletionSource<IFacebookToken>();

			var callback = new XamarinFacebookCallback<LoginResult>();

			// Read once so every handler unregisters from the same manager, even if the current
			// activity changes before the result arrives.
			var callbackManager = CallbackManager;

			callback.Success += (sender, e) =>
			{
				UnregisterCallback(callbackManager);
				tcs.SetResult(new FacebookToken(e.AccessToken));
			};

			callback.Cancel += (sender, e) =>
			{
				UnregisterCallback(callbackManager);
				tcs.SetResult(null);
			};

			callback.Error += (sender, e) =>
			{
				UnregisterCallback(callbackManager);
				tcs.SetException(e);
			};

			LoginManager.Instance.RegisterCallback(callbackManager, callback);
			LoginManager.Instance.LogIn(Activity, permissions);

			return tcs.Task;
		}

		/// <summary>
		/// Always reports true; the SDK logout runs only when an instance exists.
		/// </summary>
		public Task<bool> LogOut()
		{
			if (LoginManager.Instance != null)
				LoginManager.Instance.LogOut();

			return Task.FromResult(true);
		}

		private static void UnregisterCallback(ICallbackManager callbackManager)
		{
			LoginManager.Instance.UnregisterCallback(callbackManager);
		}
	}
}
