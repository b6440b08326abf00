/*
 * Android renderer for the shared Circle element: once an element is attached, it hosts a
 * CircleView that is given the screen density and the element itself.
 */
using Xamarin.Forms.Platform.Android;
using GardaRia.Screens.Shared;
using Android.Content;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class CircleRenderer : ViewRenderer<Circle, CircleView>
    {
        public CircleRenderer(Context context) : base (context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Circle> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The density factor is read from the context's display metrics, and ShapeView
                // links the native view back to the Forms element it draws.
                var controlView = new CircleView(Resources.DisplayMetrics.Density, Context)
                {
                    ShapeView = Element
                };

                SetNativeControl(controlView);
            }
        }
    }
}
