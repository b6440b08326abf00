/*
 * Request body for removing a device push key.
 */
namespace GardaRia.Models.API
{
	public class PushKeyDeleteRequestModel
	{
		public string DeviceKey { get; set; }
		public string DeviceType { get; set; }
	}
}
