/*
 * Names two social networks whose integer values are set explicitly, not sequential.
 */
namespace GardaRia.Models.API
{
    public enum NetworkType
    {
        Instagram = 7,
        Facebook = 13,
    }
}
