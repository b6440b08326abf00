/*
 * Builds the display data for one network account from a network record and a sequence of posts.
 * The badge count is the number of that network's posts that are not yet posted, and the overdue
 * flag is set when any of them is scheduled before the current UTC time. Instances come only from
 * From because the constructor is private, and the extension method picks a logo file by network
 * type.
 */
using GardaRia.Models.API;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaRia.Screens.Manual
{
    public class ManualNetworkAccountViewModel
    {
        private string _logoUrl;

        public Guid NetworkId { get; set; }

        public string LogoUrl
        {
            get
            {
                // A null value, either never set or null from the network's ImageUrl, falls back
                // to "icon.png" and is stored, so bindings never receive a null source.
                _logoUrl = _logoUrl ?? "icon.png";
                return _logoUrl;
            }
            set => _logoUrl = value;
        }

        public string AccountName { get; set; }

        public NetworkType Type { get; set; }

        public int BadgeCount { get; set; }

        public bool HasOverduePosts { get; set; }

        public bool HasBadge => BadgeCount > 0;

        public string Badge
        {
            get
            {
                // Gives 5 → "5", 12 → "9+" and -1 → "". A count of 0 gives "0", but HasBadge is
                // false then, so views bound to it can hide the badge.
                if (BadgeCount < 0)
                {
                    return "";
                }
                else if (BadgeCount <= 9)
                {
                    return BadgeCount.ToString();
                }
                else
                {
                    return "9+";
                }
            }
        }

        private ManualNetworkAccountViewModel()
        {
        }

        /// <summary>
        /// The posts sequence is enumerated twice, once by Count and once by Any. A post counts
        /// when HasNetworkId(network.Id) is true and IsPosted(network.Id) is false, and it is
        /// overdue when its DateTimeUtc is also earlier than now.
        /// </summary>
        public static ManualNetworkAccountViewModel From(NetworkJsoModel network, IEnumerable<PostJsoModel> posts)
        {
            return new ManualNetworkAccountViewModel
            {
                NetworkId = network.Id,
                AccountName = network.Name,
                Type = network.Type,
                LogoUrl = network.ImageUrl,
                BadgeCount = posts.Count(p => p.HasNetworkId(network.Id) && !p.IsPosted(network.Id)),
                HasOverduePosts = posts.Any(p => p.HasNetworkId(network.Id)
                                                    && !p.IsPosted(network.Id)
                                                    && p.DateTimeUtc < DateTime.UtcNow)
            };
        }
    }

    public static class ManualNetworkAccountViewModelExtensions
    {
        public static string GetNetworkTypeImage(this ManualNetworkAccountViewModel vm)
        {
            // Any type other than Facebook gets the Instagram image.
            return vm.Type == NetworkType.Facebook
                ? "img_facebook_logo_circle.png"
                : "img_instagram_logo_circle.png";
        }
    }
}
