/*
 * Describes a social network entry by id, name, image and type.
 */
namespace GardaRia.Models.API
{
	using System;
	using Newtonsoft.Json;

	public class NetworkJsoModel
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string ImageUrl { get; set; }
		public NetworkType Type { get; set; }

		[JsonIgnore]
		public bool IsValid => Type == NetworkType.Instagram || Type == NetworkType.Facebook;
	}
}
