using Android.Webkit;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Renderers.Web
{
    /// <summary>
    /// The chrome client ExtendedWebViewRenderer gives its web view; Android's defaults serve it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ExtendedWebChromeClient : WebChromeClient
    {
    }
}
