using System.Linq;
using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// A page around an ExtendedWebView: the back button goes back in the web view's history
    /// while there is any, and only then leaves the page.
    /// </summary>
    public class WebViewContainerPage : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            var webView = (Content as Layout<View>)?.Children.OfType<ExtendedWebView>().FirstOrDefault();

            if (webView != null && webView.ExtendedCanGoBack)
            {
                webView.GoBack();
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
