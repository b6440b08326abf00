using GardaRia.Models.API;

namespace GardaRia.Screens.Start
{
    /// <summary>
    /// Sign-up with Facebook: the time zone and email are asked for here.
    /// </summary>
    public class CreateAccountFacebookScreen : CreateAccountScreen
    {
        public CreateAccountFacebookScreen(SignUpDataResponseModel signUpData)
            : base(signUpData, CreateAccountKind.Facebook)
        {
        }
    }
}
