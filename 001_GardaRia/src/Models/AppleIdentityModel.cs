namespace GardaRia.Models
{
    /// <summary>
    /// What a Sign in with Apple gives back for the server.
    /// </summary>
    public class AppleIdentityModel
    {
        public AppleIdentityModel(string identityToken)
        {
            IdentityToken = identityToken;
        }

        public string IdentityToken { get; }
    }
}
