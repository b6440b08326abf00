using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// The "Log In with Facebook" button; it looks and works like any Button.
    /// </summary>
    public class FacebookLoginButton : Button
    {
    }
}
