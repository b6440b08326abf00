/*
 * Shows an error page in the mode it is given, logs when it appears and disappears, and on iOS
 * tablets resizes the error frame depending on whether the width counts as wide. The constructor
 * loads the XAML before setting the view model's mode.
 */
using GardaRia.Helpers;
using MetroLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Errors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppErrorScreen : ContentPage
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<AppErrorScreen>();

        public AppErrorScreenViewModel ViewModel
        {
            // The as-cast gives null unless the XAML set BindingContext to an
            // AppErrorScreenViewModel.
            get => BindingContext as AppErrorScreenViewModel;
        }

        public AppErrorScreen(ErrorScreenMode mode)
        {
            // This runs first so that the BindingContext is in place before ViewModel is read
            // below.
            InitializeComponent();
            ViewModel.Mode = mode;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _logger.Debug("OnAppearing");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _logger.Debug("OnDisappearing");
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Other platforms and idioms keep the bounds set in the XAML.
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                if (ExtendedDevice.IsWideScreen(width))
                {
                    // Width is proportional under the XAML flags, so a 1000-wide screen gives the
                    // frame 800 before margins; an AutoSize height keeps its natural size.
                    AbsoluteLayout.SetLayoutBounds(frameErrorInfo, new Rectangle(0.5, 0.5, 0.8, AbsoluteLayout.AutoSize));
                }
                else
                {
                    // Narrow screens give the frame the full width, still centred by the 0.5
                    // positions.
                    AbsoluteLayout.SetLayoutBounds(frameErrorInfo, new Rectangle(0.5, 0.5, 1, AbsoluteLayout.AutoSize));
                }
            }
        }
    }
}
