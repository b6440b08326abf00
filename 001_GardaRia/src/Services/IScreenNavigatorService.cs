/*
 * Navigation contract: finds shown pages by type under an optional root, shows the root screen
 * from authentication state and launch options, navigates to pages with or without a parameter,
 * closes by view model, and routes shared data and home menu selections.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Models.Sharing;
using GardaRia.Screens;
using Xamarin.Forms;

namespace GardaRia.Services
{
    public interface IScreenNavigatorService
    {
        bool IsPageShown<T>(Page rootPage = null) where T : Page;
        TPage FindShownPage<TPage>(Page rootPage = null) where TPage : Page;
        IEnumerable<TPage> FindShownPages<TPage>(Page rootPage = null);
        void ShowRootScreen(bool isAuthenticated, Dictionary<string, string> launchOptions);
        Task<bool> NavigateAsync<TPage>() where TPage : Page;
        Task<bool> CloseAsync(ViewModelBase viewModel);
        Task<bool> NavigateAsync<TPage, TParam>(TParam param) where TPage : Page;

        // Pages lifetimes
        bool ManualPostsScreenUnwanted { get; set; }
        bool AppOutdatedScreenUnwanted { get; set; }

        /// <summary>
        /// Read-only, unlike the two flags above, so callers cannot change it through this
        /// interface.
        /// </summary>
        bool PushPermissionScreenAllowed { get; }

        // External
        void HandleSharedData(IExternalPostData post);

        void HandleHomeScreenMenuSelected(HomeScreenMenuItemId menuItemId);
    }
}
