using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// The list of the manual posts screen; its cells are ExtendedViewCells.
    /// </summary>
    public class ExtendedListView : ListView
    {
    }
}
