/*
 * Request body for email sign-up with a password, a timezone and a first and last name.
 */
namespace GardaRia.Models.API
{
	public class SignUpRequestModel
	{
		public string Password { get; set; }
		public string Timezone { get; set; }
		public string Email { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
	}
}
