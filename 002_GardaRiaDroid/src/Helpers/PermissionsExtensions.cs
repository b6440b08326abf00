using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace GardaRia.Droid.Helpers
{
    public static class PermissionsExtensions
    {
        /// <summary>
        /// Asks for writing and reading the shared storage; true only when both are granted.
        /// </summary>
        public static async Task<bool> AskForStoragePermissionAsync(this IPermissions permissions)
        {
            var write = await permissions.RequestAsync<Permissions.StorageWrite>();
            var read = await permissions.RequestAsync<Permissions.StorageRead>();

            return write == PermissionStatus.Granted && read == PermissionStatus.Granted;
        }
    }
}
