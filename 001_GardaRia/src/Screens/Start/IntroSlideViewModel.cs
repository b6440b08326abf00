/*
 * Holds one intro slide's image file name, caption and image description.
 */
namespace GardaRia.Screens.Start
{
    public class IntroSlideViewModel : ViewModelBase
    {
        public string ImageSource { get; set; }

        public string Label { get; set; }

        public string ImageDescription { get; set; }
    }
}
