/*
 * Content view whose list clears each selection as soon as it is made, so no row stays
 * highlighted.
 */
using GardaRia.Screens.Manual.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GardaRia.Screens.Manual
{
	public partial class ManualPostsListView : ContentView
	{
		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var postListView = (ListView)sender;
			// Clearing the selection below raises this event again with a null item, and this
			// return ends that second call.
			if (e.SelectedItem == null) return;
			postListView.SelectedItem = null;
		}

		public ManualPostsListView()
		{
			InitializeComponent();
		}
	}
}
