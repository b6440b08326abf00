/*
 * Reads a stream into a byte array.
 */
using System.IO;

namespace GardaRia.Helpers
{
    public static class StreamExtensions
    {
        public static byte[] ReadAllBytes(this Stream instream)
        {
            // A MemoryStream returns its whole contents regardless of Position; any other stream
            // is copied from its current position to the end.
            if (instream is MemoryStream stream)
                return stream.ToArray();

            using (var memoryStream = new MemoryStream())
            {
                instream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
