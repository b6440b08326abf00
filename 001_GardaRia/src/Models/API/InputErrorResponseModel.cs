/*
 * Validation errors for one named input field.
 */
namespace GardaRia.Models.API
{
	public sealed class InputErrorResponseModel
	{
		public string Name { get; set; }
		public string[] Errors { get; set; }
	}
}
