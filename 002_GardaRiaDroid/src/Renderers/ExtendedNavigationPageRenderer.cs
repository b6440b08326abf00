/*
 * Keeps the navigation bar's title in the app's default font. OnViewAdded remembers the AppCompat
 * toolbar when the base renderer adds it. After a page change, or once the renderer has a positive
 * size, OnElementPropertyChanged rewrites the text and typeface of every TextView in that toolbar.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Application = Xamarin.Forms.Application;

namespace GardaRia.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class ExtendedNavigationPageRenderer : NavigationPageRenderer
    {
        public ExtendedNavigationPageRenderer(Context context) : base(context) { }

        private AndroidX.AppCompat.Widget.Toolbar _toolbar;

        public override void OnViewAdded(Android.Views.View child)
        {
            base.OnViewAdded(child);

            // The type must match exactly, so a subclass of Toolbar is not captured; until a
            // toolbar is captured, property changes restyle nothing.
            if (child.GetType() == typeof(AndroidX.AppCompat.Widget.Toolbar))
            {
                _toolbar = (AndroidX.AppCompat.Widget.Toolbar)child;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var update = false;
            if (e.PropertyName == "Renderer" || e.PropertyName == "CurrentPage")
            {
                update = true;
            }
            else if (e.PropertyName == "Width" || e.PropertyName == "Height")
            {
                // Size changes count only once both dimensions are positive, so the title is not
                // restyled while the layout is still empty.
                update = (Width > 0 && Height > 0);
            }

            if (update && _toolbar != null)
            {
                var navigationPage = Element as NavigationPage;

                if (navigationPage != null)
                {
                    var childCount = _toolbar.ChildCount;
                    for (var i = 0; i < childCount; i++)
                    {
                        var toolbarChild = _toolbar.GetChildAt(i);
                        var toolbarTextView = toolbarChild as TextView;

                        if (toolbarTextView != null)
                        {
                            // Reads the fontDefault resource, which must exist and be an
                            // OnPlatform<string>, or the lookup or the cast throws.
                            var fontFamily = (OnPlatform<string>)Application.Current.Resources["fontDefault"];
                            var typeface = Font.OfSize(fontFamily, NamedSize.Default).ToTypeface();

                            // The text is set again from the current page's Title so it matches
                            // the page being shown.
                            toolbarTextView.SetText(navigationPage.CurrentPage.Title, TextView.BufferType.Normal);
                            toolbarTextView.SetTypeface(typeface, TypefaceStyle.Normal);
                        }
                    }
                }
            }
        }
    }
}
