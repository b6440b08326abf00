/*
 * Reports whether the target app is available, derives permissions, clipboard text and an
 * image-download decision from post data, then shares native data.
 */
using System.Threading.Tasks;
using GardaRia.Models.Sharing;

namespace GardaRia.Adapters.Sharing
{
    public interface IManualSharingAdapter
    {
        bool IsAppAvailable { get; }

        Task<SharingPermissionResult> AskForPermissionsAsync(ManualNetworkSharingData data);
        string GetTextForClipboard(ManualNetworkSharingData data);
        bool ShouldDownloadImages(ManualNetworkSharingData data);

        Task<NetworkSharingResult> ShareAsync(NativeSharingData data);
    }
}
