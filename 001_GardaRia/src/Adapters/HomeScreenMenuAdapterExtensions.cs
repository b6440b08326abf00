/*
 * Rebuilds the home-screen shortcut menu for the current sign-in state.
 */
using System.Collections.Generic;

namespace GardaRia.Adapters
{
    public static class HomeScreenMenuAdapterExtensions
    {
        public static void Invalidate(this IHomeScreenMenuAdapter adapter, bool isLogged)
        {
            // Everything is cleared before the branch, so a signed-out call sets no items and a
            // signed-in call sets exactly the four items below.
            adapter.ClearAll();

            if (isLogged)
            {
                adapter.Set(new List<HomeScreenMenuItem>
                {
                    new HomeScreenMenuItem(HomeScreenMenuItemId.Networks, "Networks", "Open Networks page", "ic_shortcut_networks.png"),
                    new HomeScreenMenuItem(HomeScreenMenuItemId.TextClips, "Text Clips", "Open Text Clips page", "ic_shortcut_text_clips.png"),
                    new HomeScreenMenuItem(HomeScreenMenuItemId.Library, "Manage Posts", "Open Manage Posts page", "ic_shortcut_manage_posts.png"),
                    new HomeScreenMenuItem(HomeScreenMenuItemId.Help, "Help", "Open Help page", "ic_shortcut_help.png")
                });
            }
        }
    }
}
