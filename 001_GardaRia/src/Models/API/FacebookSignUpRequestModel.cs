/*
 * Request body for signing up with a Facebook token, a timezone and an email.
 */
namespace GardaRia.Models.API
{
	public class FacebookSignUpRequestModel
	{
		public string FacebookToken { get; set; }
		public string Timezone { get; set; }
		public string Email { get; set; }
	}
}
