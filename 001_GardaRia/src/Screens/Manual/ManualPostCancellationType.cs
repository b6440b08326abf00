/*
 * Whether cancelling affects one post or all posts above or below.
 */
namespace GardaRia.Screens.Manual
{
    public enum ManualPostCancellationType
    {
        Single,
        AllAbove,
        AllBelow
    }
}
