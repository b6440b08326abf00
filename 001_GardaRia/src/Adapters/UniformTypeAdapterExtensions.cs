/*
 * Extension helpers that map a file path to a MIME type through the uniform type adapter, using
 * only the path's extension.
 */
using System;
using System.IO;
using GardaRia.Models.Sharing;

namespace GardaRia.Adapters
{
    public static class UniformTypeAdapterExtensions
    {
        public static string GetMimeType(this IUniformTypeAdapter adapter, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("filePath cannot be empty");
            }
            // A path without an extension, such as "photo", falls back to the generic binary type.
            // For "photo.png", the adapter receives ".png" with the dot included.
            if (!Path.HasExtension(filePath))
            {
                return "application/octet-stream";
            }
            return adapter.GetMimeType(Path.GetExtension(filePath));
        }

        public static string GetMimeType(this IUniformTypeAdapter adapter, LocalImagePath imagePath)
        {
            return GetMimeType(adapter, imagePath.Original);
        }
    }
}
