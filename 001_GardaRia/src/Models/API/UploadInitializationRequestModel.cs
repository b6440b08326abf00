/*
 * Declares an upload's content type and its size as a long.
 */
namespace GardaRia.Models.API
{
	public class UploadInitializationRequestModel
	{
		public string ContentType { get; set; }
		public long Size { get; set; }
	}
}
