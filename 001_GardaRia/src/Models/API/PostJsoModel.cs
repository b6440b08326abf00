/*
 * Describes a scheduled post with its per-network posting statuses and attached images. The helper
 * members answer questions about those statuses and treat a null list as empty.
 */
namespace GardaRia.Models.API
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;

	public class PostJsoModel
	{
		public Guid Id { get; set; }
		public DateTime DateTimeUtc { get; set; }
		public string Caption { get; set; }
		public string Url { get; set; }
		public IList<PostNetworkStatusJsoModel> Networks { get; set; }
		public IList<ImageJsoModel> Images { get; set; }

		[JsonIgnore]
		public bool IsAllNetworksPosted
		{
			// With a null or empty Networks list there is nothing unposted, so the result is true.
			get
			{
				if (Networks != null)
					return !Networks.Any(nt => nt.IsPosted == false);

				return true;
			}
		}

		[JsonIgnore]
		public bool HasImages => Images != null && Images.Any();

		/// <summary>
		/// The comparison with true maps a null Networks list to false.
		/// </summary>
		public bool HasNetworkId(Guid networkId) => Networks?.Any(n => n.NetworkId == networkId) == true;

		/// <summary>
		/// Returns false when the network id is absent or Networks is null, and otherwise returns
		/// the first matching entry's flag.
		/// </summary>
		public bool IsPosted(Guid networkId) => Networks?.FirstOrDefault(n => n.NetworkId == networkId)?.IsPosted == true;
	}
}
