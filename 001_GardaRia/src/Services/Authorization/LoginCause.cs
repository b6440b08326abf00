/*
 * Why a login event fired: user login or token update.
 */
namespace GardaRia.Services.Authorization
{
    public enum LoginCause
    {
        UserLoggedIn,
        AuthTokenUpdated
    }
}
