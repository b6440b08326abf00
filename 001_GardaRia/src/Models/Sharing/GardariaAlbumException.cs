using System;

namespace GardaRia.Models.Sharing
{
    /// <summary>
    /// Thrown when the GardaRia album of the device gallery cannot be used.
    /// </summary>
    public class GardariaAlbumException : Exception
    {
        public GardariaAlbumException(string message)
            : base(message)
        {
        }
    }
}
