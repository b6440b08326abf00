/*
 * Store operations, each returning a bool task. The nested StoreApp enum selects which app's
 * listing OpenStoreListingAsync opens.
 */
using System.Threading.Tasks;

namespace GardaRia.Adapters
{
    public interface IAppStoreAdapter
    {
        Task<bool> OpenStoreListingAsync(StoreApp app);

        Task<bool> RequestAppReviewAsync();

        Task<bool> RequestUpdateAsync();

        enum StoreApp
        {
            GardaRia,
            Instagram,
            Facebook
        }
    }
}
