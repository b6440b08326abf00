using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// Tells keyboard and autofill what an entry holds. The platform effect is exported as
    /// "GardaRia.TextContentTypeEffect" and reads Type.
    /// </summary>
    public class TextContentTypeEffect : RoutingEffect
    {
        public TextContentTypeEffect() : base("GardaRia.TextContentTypeEffect")
        {
        }

        public TextContentType Type { get; set; }
    }
}
