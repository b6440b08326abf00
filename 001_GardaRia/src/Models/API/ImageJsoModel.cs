/*
 * Describes one media attachment of a post by id, URL, thumbnail URL and attachment type. It can
 * be copied through a typed Clone or through ICloneable.
 */
namespace GardaRia.Models.API
{
	using System;

	public class ImageJsoModel : ICloneable
	{
		public Guid Id { get; set; }
		public string Url { get; set; }
		public string ThumbnailUrl { get; set; }
		public SharingAttachmentType ImageType { get; set; }

		/// <summary>
		/// Returns a new instance with each of the four properties assigned from this one; the
		/// strings are shared references, not duplicated.
		/// </summary>
		public ImageJsoModel Clone()
		{
			return new ImageJsoModel
			{
				Id = this.Id,
				Url = this.Url,
				ThumbnailUrl = this.ThumbnailUrl,
				ImageType = this.ImageType,
			};
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}
	}
}
