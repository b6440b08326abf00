/*
 * Hints for what a text entry holds, such as username or email.
 */
namespace GardaRia.Screens.Shared
{
    public enum TextContentType
    {
        None,
        Username,
        Password,
        NewPassword,
        Email
    }
}
