/*
 * Constructs plugin and globalization types so that static references to them exist and the linker
 * keeps them in the Android build. Preserve stops the linker from stripping this class and its
 * methods. Each method only assigns to its own parameter, so calling it has no effect.
 */
using System.Globalization;
using Android.Content;
using CarouselView.FormsPlugin.Abstractions;
using CarouselView.FormsPlugin.Droid;
using FFImageLoading.Forms;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid
{
    [Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        public void Include(CarouselViewControl include)
        {
            include = new CarouselViewControl();
        }

        public void Include(HorizontalViewPager include)
        {
            include = new HorizontalViewPager((Context)null);
        }

        public void Include(ImageSourceConverter include)
        {
            include = new ImageSourceConverter();
        }

        public static void IncludeThaiLocale(ThaiBuddhistCalendar include)
        {
            include = new ThaiBuddhistCalendar();
        }
    }
}
