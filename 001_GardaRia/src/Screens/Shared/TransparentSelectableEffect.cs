using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// Gives a control a transparent background that still shows the touch feedback. The
    /// platform effect is exported as "GardaRia.TransparentSelectableEffect".
    /// </summary>
    public class TransparentSelectableEffect : RoutingEffect
    {
        public TransparentSelectableEffect() : base("GardaRia.TransparentSelectableEffect")
        {
        }
    }
}
