/*
 * Id and display name of one industry entry.
 */
namespace GardaRia.Models.API
{
	public class IndustryResponseModel
	{
		public short Id { get; set; }
		public string Name { get; set; }
	}
}
