/*
 * Publishes home screen menu items as dynamic launcher shortcuts, but only on API levels where
 * ApiHelper reports support. Each item becomes a shortcut whose intent opens MainActivity with a
 * content URI made from UriOpenMenuBase plus the item's Id. SetDynamicShortcuts replaces the whole
 * existing set, and ClearAll removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using GardaRia.Adapters;
using GardaRia.Droid.Helpers;
using Xamarin.Essentials;
using Platform = Xamarin.Essentials.Platform;

namespace GardaRia.Droid.Adapters
{
	public class HomeScreenMenuAdapter : IHomeScreenMenuAdapter
	{
		public static string UriOpenMenuBase => "content://" + Android.App.Application.Context.PackageName + "/openMenu/";

		Android.App.Activity Activity => Platform.CurrentActivity;

		public HomeScreenMenuAdapter()
		{
		}

		ShortcutManager ShortcutManager => (ShortcutManager) Activity.GetSystemService(Java.Lang.Class.FromType(typeof(ShortcutManager)));

		public void ClearAll()
		{
			if (ApiHelper.HasDynamicAppShortcuts)
			{
				ShortcutManager.RemoveAllDynamicShortcuts();
			}
		}

		public void Set(IList<HomeScreenMenuItem> items)
		{
			if (ApiHelper.HasDynamicAppShortcuts && items != null)
			{
				var shortcuts = items.Select(item =>
				{
					var icon = System.IO.Path.GetFileNameWithoutExtension(item.Icon);
					// The icon path is cut to its file name without extension and read by
					// reflection as a Resource.Drawable field, so "images/menu_home.png" resolves
					// to Resource.Drawable.menu_home.
					var iconId = (int) typeof(Resource.Drawable).GetField(icon).GetValue(null);

					var uri = Android.Net.Uri.Parse(UriOpenMenuBase + item.Id.ToString());
					var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri, Activity,
						typeof(MainActivity));
					intent.AddFlags(Android.Content.ActivityFlags.ClearTop);

					return new ShortcutInfo.Builder(Activity, item.Id.ToString())
						.SetShortLabel(item.ShortLabel)
						.SetLongLabel(item.ShortLabel)
						.SetIcon(Android.Graphics.Drawables.Icon.CreateWithResource(Activity, iconId))
						.SetIntent(intent)
						.Build();
				}).ToList();

				ShortcutManager.SetDynamicShortcuts(shortcuts);
			}
		}
	}
}
