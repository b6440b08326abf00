using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    public partial class ExpandableLabel
    {
        /// <summary>
        /// The nearest ancestor of type T, or null when there is none.
        /// </summary>
        private static Element FindParent<T>(Element element) where T : Element
        {
            var parent = element?.Parent;

            while (parent != null && !(parent is T))
            {
                parent = parent.Parent;
            }

            return parent;
        }
    }
}
