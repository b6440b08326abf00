/*
 * Request body for signing in with a Facebook token.
 */
namespace GardaRia.Models.API
{
	public class FacebookLoginRequestModel
	{
		public string FacebookToken { get; set; }
	}
}
