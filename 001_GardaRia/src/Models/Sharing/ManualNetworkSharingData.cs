/*
 * Holds everything needed to share one post to one network by hand. Construction validates both
 * ids, and the other values are stored as given.
 */
namespace GardaRia.Models.Sharing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using GardaRia.Models.API;

	public class ManualNetworkSharingData
	{
		public Guid PostId { get; }
		public Guid NetworkId { get; }
		public NetworkType NetworkType { get; }
		public string Caption { get; }
		public string Url { get; }
		public IReadOnlyList<ImageJsoModel> Images { get; }

		/// <summary>
		/// False for both a null list and an empty one.
		/// </summary>
		public bool HasImages => Images != null && Images.Any();

		public ManualNetworkSharingData(
			Guid postId, Guid networkId, NetworkType type, string caption, string url,
			IReadOnlyList<ImageJsoModel> images)
		{
			// Guid.Empty is rejected for both ids; caption, url and images may be null.
			if (postId == default(Guid))
				throw new ArgumentException($"Id {postId} not a valid post GUID");

			if (networkId == default(Guid))
				throw new ArgumentException($"Target netword id {networkId} is not a valid GUID");

			PostId = postId;
			NetworkId = networkId;
			NetworkType = type;
			Caption = caption;
			Images = images;
			Url = url;
		}
	}
}
