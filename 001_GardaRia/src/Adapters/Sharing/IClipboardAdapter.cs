/*
 * Copies a given text string to the clipboard.
 */
namespace GardaRia.Adapters.Sharing
{
    public interface IClipboardAdapter
    {
        void CopyToClipboard(string text);
    }
}
