/*
 * Declares a circle view whose fill color, outline color and outline thickness are bindable
 * properties, so XAML, styles and bindings can set them. The class only holds these values; a
 * platform renderer reads them and draws. Both colors default to Color.Default and the thickness
 * to 0, so an outline that is never set has no width.
 */
using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// A filled circle with an outline, drawn by the platform renderer.
    /// </summary>
    public class Circle : View
    {
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Circle), Color.Default);

        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(Circle), Color.Default);

        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(Circle), 0d);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }
}
