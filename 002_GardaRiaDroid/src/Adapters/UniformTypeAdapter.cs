/*
 * Converts between MIME types and file extensions using Android's MimeTypeMap. Any exception is
 * logged and turned into an empty string. A lookup with no match returns whatever MimeTypeMap
 * gives.
 */
using System;
using GardaRia.Adapters;
using MetroLog;
using Xamarin.Forms.Internals;
using AMimeTypeMap = Android.Webkit.MimeTypeMap;

namespace GardaRia.Droid.Adapters
{
	[Preserve(AllMembers = true)]
	public class UniformTypeAdapter : IUniformTypeAdapter
	{
		public string GetExtension(string mimeType)
		{
			try
			{
				return AMimeTypeMap.Singleton.GetExtensionFromMimeType(mimeType);
			}
			catch (Exception e)
			{
				LogManagerFactory.DefaultLogManager.GetLogger<UniformTypeAdapter>()
					.Error($"Cannot get extension from MIME \"{mimeType}\"", e);
				return string.Empty;
			}
		}

		public string GetMimeType(string extension)
		{
			string TrimExtension(string value)
			{
				if (value == null)
				{
					return value;
				}

				// Strips one leading dot, so ".pdf" becomes "pdf"; a lone "." has length 1 and
				// passes through unchanged.
				if (value.Length > 1 && value[0] == '.')
				{
					return value.Substring(1);
				}

				return value;
			}

			try
			{
				return AMimeTypeMap.Singleton.GetMimeTypeFromExtension(TrimExtension(extension));
			}
			catch (Exception e)
			{
				LogManagerFactory.DefaultLogManager.GetLogger<UniformTypeAdapter>()
					.Error($"Cannot get MIME type from \"{extension}\"", e);
				return string.Empty;
			}
		}
	}
}
