/*
 * Request body for registering a device push key, with app and OS versions.
 */
namespace GardaRia.Models.API
{
	public class PushKeySetRequestModel
	{
		public string DeviceKey { get; set; }
		public string DeviceType { get; set; }
		public string Version { get; set; }
		public string OSVersion { get; set; }
	}
}
