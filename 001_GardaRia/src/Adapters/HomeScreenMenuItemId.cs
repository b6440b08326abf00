/*
 * Home screen menu item identifiers, numbered explicitly from 1 to 5.
 */
namespace GardaRia.Adapters
{
    public enum HomeScreenMenuItemId
    {
        Schedule = 1,
        Networks = 2,
        TextClips = 3,
        Library = 4,
        Help = 5
    }
}
