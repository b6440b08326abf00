/*
 * Login response holding a token and a URL on top of the inherited error arrays.
 */
namespace GardaRia.Models.API
{
	using Newtonsoft.Json;

	public class LoginResponseModel : ErrorResonseModelBase
	{
		/// <summary>
		/// These map the short JSON keys "tkn" and "url".
		/// </summary>
		[JsonProperty("tkn")]
		public string Token { get; set; }

		[JsonProperty("url")]
		public string Url { get; set; }
	}
}
