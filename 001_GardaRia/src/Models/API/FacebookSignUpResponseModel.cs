/*
 * Facebook sign-up response; it adds nothing to the shared token, URL and error fields.
 */
namespace GardaRia.Models.API
{
	using Newtonsoft.Json;

	public class FacebookSignUpResponseModel : LoginResponseModel
	{
	}
}
