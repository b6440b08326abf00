namespace GardaRia.Screens.Manual.Cells
{
	[global::Xamarin.Forms.ContentPropertyAttribute("Content")]
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Screens/Manual/Cells/ManualPostSwipeView.xaml")]
	public class ManualPostSwipeView : global::Xamarin.Forms.SwipeView
	{
		public ManualPostSwipeView()
		{
			// Loads the XAML swipe items. Without this call, no actions appear and
			// DoNotPostCommand is never bound.
			InitializeComponent();
		}
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled)
			{
				var resroot = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof (global::GardaRia.Screens.Manual.Cells.ManualPostSwipeView)).Assembly;
				var gr = new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery(); gr.AssemblyName = resroot.GetName(); gr.ResourcePath = "Screens/Manual/Cells/ManualPostSwipeView.xaml";gr.Instance = this;if(global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(gr)){__InitComponentRuntime(); return;}
			}
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::GardaRia.Screens.Manual.Cells.ManualPostSwipeView));
		}
		/// <summary>
		/// Runs only when ResourceLoader can supply this XAML.
		/// </summary>
		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml<global::GardaRia.Screens.Manual.Cells.ManualPostSwipeView>(this, typeof(global::GardaRia.Screens.Manual.Cells.ManualPostSwipeView));
		}
	}
}
