/*
 * Create account screen states: loading, error or main content.
 */
namespace GardaRia.Screens.Start
{
    public enum CreateAccountScreenViewMode
    {
        Loading,
        Error,
        Main
    }
}
