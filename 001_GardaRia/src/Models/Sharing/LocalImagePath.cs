/*
 * Wraps a local file path with its attachment type. It rejects a null path, exposes the file name,
 * and prints as the path.
 */
namespace GardaRia.Models.Sharing
{
	using System;
	using System.IO;

	using GardaRia.Models.API;

	public sealed class LocalImagePath
	{
		public string Original { get; }
		/// <summary>
		/// Path.GetFileName drops the directory part, for example "/tmp/a/photo.png" gives
		/// "photo.png".
		/// </summary>
		public string Name => Path.GetFileName(Original);
		public SharingAttachmentType Type { get; }

		public LocalImagePath(string original, SharingAttachmentType type)
		{
			Original = original ?? throw new ArgumentNullException(nameof(original));
			Type = type;
		}

		public override string ToString() => Original;
	}
}
