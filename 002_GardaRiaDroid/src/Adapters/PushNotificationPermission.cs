/*
 * Xamarin.Essentials permission type that asks for the POST_NOTIFICATIONS runtime permission
 * through the Essentials Permissions API.
 */
using Android.Service.Voice;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
	[Preserve(AllMembers = true)]
	public class PushNotificationPermission : Permissions.BasePlatformPermission
	{
		public override (string androidPermission, bool isRuntime)[] RequiredPermissions
		{
			get
			{
				return new[] {(Android.Manifest.Permission.PostNotifications, true)};
			}
		}
	}
}
