/*
 * Converts between MIME types and file extensions in both directions.
 */
namespace GardaRia.Adapters
{
    public interface IUniformTypeAdapter
    {
        string GetExtension(string mimeType);
        string GetMimeType(string extension);
    }
}
