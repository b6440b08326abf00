// Stand-in for FFImageLoading.Transformations, which no package registry serves here: the
// circle transformation keeps its border; nothing is drawn.
namespace FFImageLoading.Transformations
{
    public class CircleTransformation : Work.ITransformation
    {
        public CircleTransformation(double borderSize, string borderHexColor)
        {
            BorderSize = borderSize;
            BorderHexColor = borderHexColor;
        }

        public double BorderSize { get; }

        public string BorderHexColor { get; }
    }
}
