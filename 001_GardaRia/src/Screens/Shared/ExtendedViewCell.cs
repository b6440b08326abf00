using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// A cell that is not clickable shows no highlight when tapped.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
        public bool IsClickable { get; set; } = true;
    }
}
