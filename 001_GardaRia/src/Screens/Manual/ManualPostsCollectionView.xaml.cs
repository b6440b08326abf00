/*
 * Xamarin.Forms content view with no logic beyond loading its XAML.
 */
namespace GardaRia.Screens.Manual
{
	public partial class ManualPostsCollectionView : Xamarin.Forms.ContentView
	{
		public ManualPostsCollectionView()
		{
			// Builds the elements declared in the paired XAML file.
			InitializeComponent();
		}
	}
}
