/*
 * Declares async saving of local image paths, which yields platform paths, and a bulk delete that
 * reports success as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GardaRia.Models.Sharing;
using GardaRia.Droid.Models;

namespace GardaRia.Droid.Adapters.Sharing
{
    public interface IDeviceGalleryAdapter
    {
        Task<IList<PlatformLocalImagePath>> SaveAsync(IEnumerable<LocalImagePath> fileNames);

        Task<bool> DeleteAllAsync();
    }
}
