/*
 * Subclasses the plugin's CarouselViewControl, adding no members beyond an empty constructor.
 */
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    public class ExtendedCarouselViewControl : CarouselViewControl
    {
        public ExtendedCarouselViewControl()
        {
        }
    }
}
