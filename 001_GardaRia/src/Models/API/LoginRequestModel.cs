/*
 * Request body for signing in with a username and password.
 */
namespace GardaRia.Models.API
{
	public class LoginRequestModel
	{
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
