/*
 * Supplies an FFImageLoading circle transformation from a border size, a hex border color and
 * minimum requested dimensions.
 */
using FFImageLoading.Work;

namespace GardaRia.Adapters
{
    public interface IFFImageTransformationLocator
    {
        ITransformation GetCircleTransformation(float borderSize, string borderHexColor, int minimalWidthRequest, int minimalHeightRequest);
    }
}
