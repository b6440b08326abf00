using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// The app's navigation page; its Android renderer styles the toolbar title.
    /// </summary>
    public class ExtendedNavigationPage : NavigationPage
    {
        public ExtendedNavigationPage(Page root) : base(root)
        {
        }
    }
}
