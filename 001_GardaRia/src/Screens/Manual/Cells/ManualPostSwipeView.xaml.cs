/*
 * A Xamarin.Forms SwipeView whose layout comes from paired XAML.
 */
namespace GardaRia.Screens.Manual.Cells
{
	public partial class ManualPostSwipeView : Xamarin.Forms.SwipeView
	{
		public ManualPostSwipeView()
		{
			// Builds the children declared in XAML.
			InitializeComponent();
		}
	}
}
