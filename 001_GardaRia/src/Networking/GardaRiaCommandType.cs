/*
 * Kinds of app command, with Unknown first and so the default zero value.
 */
namespace GardaRia.Networking
{
    public enum GardaRiaCommandType
    {
        Unknown,
        Logout,
        Diagnostics,
        CleanUpImages,
        ShareImage,
        SaveImage,
        Subscriptions,
        PushRegister,
        FacebookNativeAuth,
        LaunchBrowser
    }
}
