using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// What an ExtendedWebView shows; like Xamarin.Forms WebViewSource, it loads itself through
    /// the renderer.
    /// </summary>
    public abstract class ExtendedWebViewSource
    {
        public abstract void Load(IWebViewDelegate renderer);
    }

    /// <summary>
    /// A page loaded from a URL.
    /// </summary>
    public class ExtendedUrlWebViewSource : ExtendedWebViewSource
    {
        public string Url { get; set; }

        public override void Load(IWebViewDelegate renderer)
        {
            renderer.LoadUrl(Url);
        }

        public override string ToString() => Url;
    }
}
