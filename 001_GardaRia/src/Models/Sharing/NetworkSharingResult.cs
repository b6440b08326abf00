/*
 * Result of sharing to a network. Shared is the data, and the factories fix the three possible
 * outcomes.
 */
namespace GardaRia.Models.Sharing
{
	using GardaRia.Models.API;

	public class NetworkSharingResult : ApiClientResponse<bool, string>
	{
		public bool Shared => Data;
		public bool HasTargetApp { get; }
		public string DeviceGalleryItemId { get; }

		/// <summary>
		/// Private, so only the three factories below create results.
		/// </summary>
		private NetworkSharingResult(bool shared, bool hasTargetApp, string error, string deviceGalleryItemId) 
			: base(shared, error)
		{
			HasTargetApp = hasTargetApp;
			DeviceGalleryItemId = deviceGalleryItemId;
		}

		/// <summary>
		/// Returns a new instance on each read. Shared is false, so HasData and IsOk are false.
		/// </summary>
		public static NetworkSharingResult NoTargetApp => new NetworkSharingResult(false, false, null, null);
		/// <summary>
		/// The only outcome with IsOk true, because Shared true counts as data and the error is
		/// null.
		/// </summary>
		public static NetworkSharingResult Success(string galleryItemId = null) => new NetworkSharingResult(true, true, null, galleryItemId);
		/// <summary>
		/// HasTargetApp stays true, unlike NoTargetApp; a null error here leaves HasError false.
		/// </summary>
		public static NetworkSharingResult Failed(string error) => new NetworkSharingResult(false, true, error, null);
	}
}
