/*
 * A loading placeholder: a centred stack holds a running activity indicator over a fixed label.
 * Both take their styles from resources looked up by key, and because the lookups are dynamic, a
 * later change to those resources restyles them.
 */
using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// Shown while a screen loads: a "Loading..." label, with a spinning indicator above it when
    /// ShowLoadingIndicator is true.
    /// </summary>
    public class WorkingView : ContentView
    {
        public static readonly BindableProperty ShowLoadingIndicatorProperty = BindableProperty.Create(nameof(ShowLoadingIndicator), typeof(bool), typeof(WorkingView), true);

        public bool ShowLoadingIndicator
        {
            get => (bool)GetValue(ShowLoadingIndicatorProperty);
            set => SetValue(ShowLoadingIndicatorProperty, value);
        }

        public WorkingView()
        {
            var indicator = new ActivityIndicator { IsRunning = true };
            indicator.SetDynamicResource(ActivityIndicator.ColorProperty, "colorActivityIndicator");
            // The binding's source is this view, so setting ShowLoadingIndicator to false hides
            // only the spinner and the label stays visible. The property defaults to true.
            indicator.SetBinding(IsVisibleProperty, new Binding(nameof(ShowLoadingIndicator), source: this));

            var label = new Label { Text = "Loading...", HorizontalTextAlignment = TextAlignment.Center };
            label.SetDynamicResource(StyleProperty, "styleLabelDefault");

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children = { indicator, label }
            };
        }
    }
}
