/*
 * Error screen modes; the only one is AppIsOutdated.
 */
namespace GardaRia.Screens.Errors
{
    public enum ErrorScreenMode
    {
        AppIsOutdated
    }
}
