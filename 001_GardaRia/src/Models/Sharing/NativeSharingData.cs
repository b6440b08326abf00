/*
 * Holds caption, URL and image data for native sharing. The four-argument constructor keeps
 * ImageUrls and ImagePaths consistent.
 */
namespace GardaRia.Models.Sharing
{
	using System;
	using System.Collections.Generic;

	public class NativeSharingData
	{
		public string Caption { get; }

		public string Url { get; }

		public IReadOnlyList<string> ImageUrls { get; }

		public IReadOnlyList<LocalImagePath> ImagePaths { get; }

		/// <summary>
		/// Leaves ImagePaths null whatever imageUrls holds.
		/// </summary>
		public NativeSharingData(string caption, string url, IReadOnlyList<string> imageUrls)
		{
			Caption = caption;
			Url = url;
			ImageUrls = imageUrls;
		}

		public NativeSharingData(string caption, string url, IReadOnlyList<string> imageUrls, IReadOnlyList<LocalImagePath> imagePaths)
		{
			Caption = caption;
			Url = url;
			ImageUrls = imageUrls;

			// Either both lists are null or both are set with equal Count. For example, 3 URLs
			// with 2 paths throws, and 3 with 3 passes.
			if (imageUrls == null && imagePaths != null)
				throw new ArgumentException("Value cannot be set since ImageUrls = null", nameof(imagePaths));

			if (imageUrls != null && imagePaths == null)
				throw new ArgumentNullException(nameof(imagePaths), "Value cannot be null");

			if (imageUrls != null && imagePaths != null &&
				imageUrls.Count != imagePaths.Count)
				throw new ArgumentException("The length must be equat to ImageUrls length", nameof(imagePaths));

			// Assigned only after the checks pass; ImageUrls is set before them, but a throw
			// discards the object anyway.
			ImagePaths = imagePaths;
		}
	}
}
