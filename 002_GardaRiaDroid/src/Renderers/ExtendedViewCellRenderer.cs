using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Xamarin.Forms.Internals;
using Android.Views;
using GardaRia.Screens.Shared;

namespace GardaRia.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class ExtendedViewCellRenderer : ViewCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var view = base.GetCellCore(item, convertView, parent, context);

            // Cells of any other type are returned as the base renderer built them.
            var extendedItem = item as ExtendedViewCell;
            
            if (extendedItem == null)
            {
                return view;
            }

            // Cells that are not clickable get a transparent white background in place of the
            // default tap highlight; a recycled row shown for a clickable cell gets it back.
            if (!extendedItem.IsClickable)
            {
                view.SetBackgroundResource(Resource.Color.ColorWhiteTransparent);
            }
            else
            {
                view.SetBackgroundResource(0);
            }
            
            return view;
        }
    }
}
