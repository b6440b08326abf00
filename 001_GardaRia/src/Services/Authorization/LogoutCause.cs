/*
 * Why logout happened: user action or an outdated app.
 */
namespace GardaRia.Services.Authorization
{
    public enum LogoutCause
    {
        UserLoggedOut,
        AppIsOutdated
    }
}
