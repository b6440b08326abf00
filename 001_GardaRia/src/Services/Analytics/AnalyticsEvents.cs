/*
 * Defines the event-name strings handed to the analytics adapter. Single actions get fixed names,
 * while post, cancel and snooze actions each get a lookup table keyed by NetworkType.
 */
using System.Collections.Generic;
using GardaRia.Models.API;

namespace GardaRia.Services.Analytics
{

	public static class AnalyticsEvents
	{
		public const string AppOpen = "app_open";
		public const string OpenManualPostsScreen = "open_manual_posts_screen";
		public const string ImageSystemShare = "image_system_share";
		public const string ImageSystemSave = "image_system_save";
		public const string Login = "login";
		public const string Logout = "logout";
		public const string OpenWebPage = "open_webpage";
		public const string ContactSupport = "contact_support";
		public const string AccountCreated = "account_created";
		
		/// <summary>
		/// Only Facebook and Instagram have entries. Indexing any of these tables with another
		/// NetworkType throws KeyNotFoundException, and the service's Post, CancelPost and
		/// SnoozePost index them directly.
		/// </summary>
		public static readonly IReadOnlyDictionary<NetworkType, string> Post = new Dictionary<NetworkType, string>
		{
            {NetworkType.Facebook, "post_to_facebook"},
            {NetworkType.Instagram, "post_to_instagram"}
		};

		public static readonly IReadOnlyDictionary<NetworkType, string> Cancel = new Dictionary<NetworkType, string>
		{
            {NetworkType.Facebook, "cancel_facebook_post"},
            {NetworkType.Instagram, "cancel_instagram_post"}
		};

		public static readonly IReadOnlyDictionary<NetworkType, string> Snooze = new Dictionary<NetworkType, string>
		{
            {NetworkType.Facebook, "snooze_facebook_post"},
            {NetworkType.Instagram, "snooze_instagram_post"}
		};

	}

}
