/*
 * Login and account creation causes, one per manual, Facebook and Apple.
 */
namespace GardaRia.Services.Authorization
{
    public enum ApiAuthCause
    {
        LoginManual,
        LoginFacebook,
        LoginApple,
        AccountCreatedManual,
        AccountCreatedFacebook,
        AccountCreatedApple
    }
}
