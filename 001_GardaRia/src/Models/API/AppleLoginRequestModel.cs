/*
 * Request body for signing in with an Apple identity token.
 */
namespace GardaRia.Models.API
{
	public class AppleLoginRequestModel
	{
		public string IdentityToken { get; set; }
	}
}
