/*
 * Groups posts with the user's networks and derives counts and flags from the current UTC time.
 * The Has* flags other than HasValidNetworks first require at least one Instagram or Facebook
 * network, but BadgeCount does not.
 */
namespace GardaRia.Models.API
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;

	public class PostsResponseSectionModel
	{
		public IList<PostJsoModel> Posts { get; set; }
		public IList<NetworkJsoModel> Networks { get; set; }

		[JsonIgnore]
		public int BadgeCount
		{
			// Counts unposted network entries, not posts, and only on posts whose time lies more
			// than one minute in the past. Example: a post due at 10:00 with two networks, one
			// unposted, adds 0 at 10:00:30 and adds 1 at 10:01:30.
			get
			{
				if (Posts == null)
					return 0;

				// Reading the clock once gives every post the same reference time.
				var now = DateTime.UtcNow;

				return Posts
					.Where(p => now > p.DateTimeUtc.AddMinutes(1))
					.Where(p => p.Networks != null)
					.Sum(p => p.Networks.Count(n => !n.IsPosted));
			}
		}

		[JsonIgnore]
		public bool HasValidNetworks
		{
			get
			{
				if (Networks != null)
					return Networks.Any(n => n.IsValid);

				return false;
			}
		}

		[JsonIgnore]
		public bool HasUnposted
		{
			get
			{
				if (HasValidNetworks && Posts != null)
					return Posts.Any(p => !p.IsAllNetworksPosted);

				return false;
			}
		}

		[JsonIgnore]
		public bool HasOverduePosts
		{
			// Together with HasFuturePosts this splits posts that are not fully posted at the
			// current time: earlier than now is overdue, and now or later is future.
			get
			{
				var now = DateTime.UtcNow;
				if (HasValidNetworks && Posts != null)
					return Posts.Where(p => !p.IsAllNetworksPosted).Any(p => p.DateTimeUtc < now);

				return false;
			}
		}

		[JsonIgnore]
		public bool HasFuturePosts
		{
			get
			{
				var now = DateTime.UtcNow;
				if (HasValidNetworks && Posts != null)
					return Posts.Where(p => !p.IsAllNetworksPosted).Any(p => p.DateTimeUtc >= now);

				return false;
			}
		}

		[JsonIgnore]
		public bool HasHistoricPosts
		{
			// True when any post has at least one network already marked as posted, even if its
			// other networks are still pending.
			get
			{
				if (HasValidNetworks && Posts != null)
					return Posts.Any(p => p.Networks != null && p.Networks.Any(n => n.IsPosted));

				return false;
			}
		}
	}
}
