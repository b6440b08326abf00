/*
 * Wraps system sharing: email and text, saving or sharing a local image, deleting all shared
 * items, gallery permission and opening a gallery item by id.
 */
using System.Threading.Tasks;
using GardaRia.Models.Sharing;

namespace GardaRia.Adapters.Sharing
{
    public interface ISystemSharingAdapter
    {
        Task<bool> ShareEmailAsync(string to, string subject, string body);
        Task<bool> ShareTextAsync(string message);
        Task<GallerySavingResult> SaveImageAsync(LocalImagePath filePath);
        Task<NetworkSharingResult> ShareImageAsync(LocalImagePath filePath);
        Task<bool> DeleteAllSharedAsync();
        Task<SharingPermissionResult> AskForGalleryPermission();
        Task OpenGalleryItemAsync(string itemId);
    }
}
