/*
 * Turns a login response's Url string into a Uri.
 */
namespace GardaRia.Models.API
{
	using System;

	public static class LoginResonseModelExtensions
	{
		/// <summary>
		/// The Uri constructor throws when Url is null or not a valid absolute URI.
		/// </summary>
		public static Uri GetUri(this LoginResponseModel model) => new Uri(model.Url);
	}
}
