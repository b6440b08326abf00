/*
 * Opens the system details settings screen for the current activity's package. The intent runs in
 * a new task that keeps no history and stays out of recents. Any exception, including a null
 * current activity, makes the method return false.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using GardaRia.Adapters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Platform = Xamarin.Essentials.Platform;

namespace GardaRia.Droid.Adapters
{
	public class SystemSettingsAdapter : ISystemSettingsAdapter
	{
		private Context Context => Activity ?? Android.App.Application.Context;
		Activity Activity => Platform.CurrentActivity;

		public bool OpenAppSettings()
		{
			try
			{
				var intent = new Intent();
				intent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
				intent.AddCategory(Intent.CategoryDefault);
				intent.SetData(Android.Net.Uri.Parse("package:" + Activity.PackageName));
				intent.AddFlags(ActivityFlags.NewTask);
				intent.AddFlags(ActivityFlags.NoHistory);
				intent.AddFlags(ActivityFlags.ExcludeFromRecents);
				Activity.StartActivity(intent);
			}
			catch
			{
				return false;
			}

			return true;
		}
	}
}
