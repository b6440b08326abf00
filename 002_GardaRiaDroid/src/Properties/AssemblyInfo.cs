using GardaRia.Droid.Effects;
using GardaRia.Droid.Renderers;
using GardaRia.Droid.Renderers.Web;
using GardaRia.Screens.Shared;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(Circle), typeof(CircleRenderer))]
[assembly: ExportRenderer(typeof(CircularProgressView), typeof(CircularProgressViewRenderer))]
[assembly: ExportRenderer(typeof(ExtendedNavigationPage), typeof(ExtendedNavigationPageRenderer))]
[assembly: ExportCell(typeof(ExtendedViewCell), typeof(ExtendedViewCellRenderer))]
[assembly: ExportRenderer(typeof(PopupImage), typeof(PopupImageRenderer))]
[assembly: ExportRenderer(typeof(ExtendedWebView), typeof(ExtendedWebViewRenderer))]

// The shared RoutingEffects resolve "GardaRia.<effect name>".
[assembly: ResolutionGroupName("GardaRia")]
[assembly: ExportEffect(typeof(TransparentSelectableDroidEffect), "TransparentSelectableEffect")]
[assembly: ExportEffect(typeof(PlatformTextContentTypeEffect), "TextContentTypeEffect")]
