/*
 * Network sharing operations: asks for saving or post-sharing permissions, saves or shares an
 * image by id and URL, shares, cancels or snoozes a manual post, deletes obsolete or all device
 * images, and shares text or email. Post and image calls accept an optional cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Models.Sharing;
using GardaRia.Models.API;

namespace GardaRia.Services.Sharing
{
    public interface INetworkSharingService
    {
        Task<SharingPermissionResult> AskForSavingPermission();

        Task<SharingPermissionResult> AskForSharingPermissionsAsync(ManualNetworkSharingData sharingData);

        Task<GallerySavingResult> SaveImageAsync(Guid id, string url, CancellationToken token = default);
        Task<NetworkSharingResult> ShareImageAsync(Guid id, string url, string caption, CancellationToken token = default);
        Task<NetworkSharingResult> SharePostAsync(ManualNetworkSharingData post, CancellationToken token = default);
        Task<bool> CancelPostAsync(ManualNetworkSharingData post, CancellationToken token = default);

        /// <summary>
        /// Snoozing yields a nullable DateTime rather than a bool, unlike CancelPostAsync.
        /// </summary>
        Task<DateTime?> SnoozePostAsync(ManualNetworkSharingData post, CancellationToken token = default);
        Task DeleteObsoleteImagesAsync(PostsResponseSectionModel data, CancellationToken token = default);
        Task<bool> DeleteDeviceImagesAsync(CancellationToken token = default);

        Task<bool> ShareTextAsync(string text);
        Task<bool> ShareEmailAsync(string to, string subject, string body);
    }
}
