/*
 * Request body for signing up with an Apple identity token and a timezone.
 */
namespace GardaRia.Models.API
{
	public class AppleSignUpRequestModel
	{
		public string IdentityToken { get; set; }
		public string Timezone { get; set; }
	}
}
