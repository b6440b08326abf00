/*
 * Result of saving to the device gallery: the data is the saved item's id and the error is a
 * string.
 */
namespace GardaRia.Models.Sharing
{
	using GardaRia.Models.API;

	public sealed class GallerySavingResult : ApiClientResponse<string, string>
	{
		public string DeviceGalleryItemId => Data;

		/// <summary>
		/// A null id gives HasData false, so IsOk needs a non-null id and a null error.
		/// </summary>
		public GallerySavingResult(string deviceGalleryItemId, string error = null)
			: base(deviceGalleryItemId, error) { }
	}
}
