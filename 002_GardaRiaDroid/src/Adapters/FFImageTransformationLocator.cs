/*
 * Supplies FFImageLoading's circle transformation for round images, built from a border size and a
 * hex border colour.
 */
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using GardaRia.Adapters;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
    [Preserve(AllMembers = true)]
    public class FFImageTransformationLocator : IFFImageTransformationLocator
    {
        public ITransformation GetCircleTransformation(float borderSize, string borderHexColor, int minimalWidthRequest, int minimalHeightRequest)
        {
            // Each call creates a new transformation object.
            return new CircleTransformation(borderSize, borderHexColor);
        }
    }
}
