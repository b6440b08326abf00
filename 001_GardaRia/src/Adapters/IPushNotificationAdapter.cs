using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GardaRia.Adapters
{
    /// <summary>
    /// Push token, topic subscription and permission access behind one platform interface.
    /// </summary>
    public interface IPushNotificationAdapter
    {
        /// <summary>
        /// Returns the registration token on iOS & Android. Failure on UWP.
        /// </summary>
        Task<string> GetPushKeyAsync();

        Task SubscribeAsync();

        Task UnsubscribeAsync();

        /// <summary>
        /// Shows the system prompt; GetPushPermissionStatusAsync only reads the current state.
        /// </summary>
        Task<PermissionStatus> AskForPushPermissionsAsync();

        Task<PermissionStatus> GetPushPermissionStatusAsync();

        void OpenSystemPermissionSettings();
    }
}
