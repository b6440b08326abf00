/*
 * Progress callback receiving three long counters: bytes, total bytes, expected total.
 */
namespace GardaRia.Networking
{
    public delegate void ProgressDelegate(long bytes, long totalBytes, long totalBytesExpected);
}
