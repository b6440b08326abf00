/*
 * Gives the path to use for the JPEG version of a local image.
 */
namespace GardaRia.Models.Sharing
{
	using GardaRia.Helpers;

	public static class LocalImagePathExtensions
	{
		public static string GetConvertedJpeg(this LocalImagePath self)
			=> ExtendedDevice.OnPlatform(self.Original + "_converted.jpg", self.Original);
	}
}
