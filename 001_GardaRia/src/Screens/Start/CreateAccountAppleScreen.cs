using GardaRia.Models.API;

namespace GardaRia.Screens.Start
{
    /// <summary>
    /// Sign-up with Apple: only the time zone is asked for here.
    /// </summary>
    public class CreateAccountAppleScreen : CreateAccountScreen
    {
        public CreateAccountAppleScreen(SignUpDataResponseModel signUpData)
            : base(signUpData, CreateAccountKind.Apple)
        {
        }
    }
}
