using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// A progress bar drawn as a ring: ProgressColor for the done part, RemainingColor for the
    /// rest and InnerColor inside the ring.
    /// </summary>
    public class CircularProgressView : ProgressBar
    {
        public static readonly BindableProperty InnerColorProperty = BindableProperty.Create(nameof(InnerColor), typeof(Color), typeof(CircularProgressView), Color.Default);

        public static readonly BindableProperty RemainingColorProperty = BindableProperty.Create(nameof(RemainingColor), typeof(Color), typeof(CircularProgressView), Color.Default);

        public Color InnerColor
        {
            get => (Color)GetValue(InnerColorProperty);
            set => SetValue(InnerColorProperty, value);
        }

        public Color RemainingColor
        {
            get => (Color)GetValue(RemainingColorProperty);
            set => SetValue(RemainingColorProperty, value);
        }
    }
}
