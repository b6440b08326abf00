/*
 * Converts between MIME type strings and SharingAttachmentType, and groups the types into image,
 * bitmap image and video. The two directions are not exact inverses.
 */
namespace GardaRia.Models.API
{
	public static class SharingAttachmentTypeExtensions
	{
		/// <summary>
		/// Matching is exact and case-sensitive, so "IMAGE/PNG" gives Unknown. A null string also
		/// falls to the default and yields Unknown rather than throwing.
		/// </summary>
		public static SharingAttachmentType MimeTypeToSharingAttachmentType(this string self)
		{
			switch (self)
			{
				case "video/mp4":
					return SharingAttachmentType.Mp4;
				case "video/quicktime":
					return SharingAttachmentType.QuickTime;
				case "image/gif":
					return SharingAttachmentType.Gif;
				case "image/jpeg":
				// Both spellings map to Jpeg, but ToMimeType always returns "image/jpeg", so
				// "image/jpg" does not survive a round trip.
				case "image/jpg":
					return SharingAttachmentType.Jpeg;
				case "image/png":
					return SharingAttachmentType.Png;
				default:
					return SharingAttachmentType.Unknown;
			}
		}

		/// <summary>
		/// Unknown and any value not listed map to "application/octet-stream", which converts back
		/// to Unknown.
		/// </summary>
		public static string ToMimeType(this SharingAttachmentType self)
		{
			switch (self)
			{
				case SharingAttachmentType.Jpeg:
					return "image/jpeg";
				case SharingAttachmentType.Png:
					return "image/png";
				case SharingAttachmentType.Gif:
					return "image/gif";
				case SharingAttachmentType.Mp4:
					return "video/mp4";
				case SharingAttachmentType.QuickTime:
					return "video/quicktime";
				case SharingAttachmentType.Unknown:
				default:
					return "application/octet-stream";
			}
		}

		public static bool IsImage(this SharingAttachmentType self)
			=> self == SharingAttachmentType.Jpeg || self == SharingAttachmentType.Png || self == SharingAttachmentType.Gif;

		/// <summary>
		/// Same as IsImage minus Gif.
		/// </summary>
		public static bool IsBitmapImage(this SharingAttachmentType self)
			=> self == SharingAttachmentType.Jpeg || self == SharingAttachmentType.Png;

		public static bool IsVideo(this SharingAttachmentType self)
			=> self == SharingAttachmentType.Mp4 || self == SharingAttachmentType.QuickTime;
	}
}
