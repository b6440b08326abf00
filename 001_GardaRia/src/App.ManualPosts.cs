/*
 * Applies a posts response: badge count from the Instagram section, or 0 if absent, and the
 * response config go to their providers. Afterwards, an authenticated user with overdue posts is
 * taken to the posts screen unless it is already shown.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;

using GardaRia.Models;
using GardaRia.Models.API;
using GardaRia.Services;
using GardaRia.Services.Configurations;
using GardaRia.Networking;
using GardaRia.Helpers;
using GardaRia.Screens;
using GardaRia.Screens.Manual;

namespace GardaRia
{
    public partial class App
    {
		private void HandleApiDataReceived(object sender, ManualPostsResponseModel args)
		{
			var section = args.Instagram;
			var config = args.Config;

			_badgeAdapter.Badge = section == null ? 0 : section.BadgeCount;

			_configProvider.SetSource(config);

			// One-shot flag: the first response after it is set skips navigation, while badge and
			// config above are still applied.
			if (_navigatorService.ManualPostsScreenUnwanted)
			{
				_navigatorService.ManualPostsScreenUnwanted = false;

				return;
			}

			if (section == null)
			{
				_badgeAdapter.Badge = 0;
			}
			else
			{
				if (_userAuthService.IsAuthenticated && section.HasOverduePosts)
				{
					if (!_navigatorService.IsPageShown<ManualPostsScreen>())
					{
						_navigatorService.NavigateAsync<ManualPostsScreen, PostsResponseSectionModel>(section);
					}
				}
			}
		}
    }
}
