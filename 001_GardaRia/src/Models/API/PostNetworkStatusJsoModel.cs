namespace GardaRia.Models.API
{
	using System;

	public class PostNetworkStatusJsoModel
	{
		public Guid NetworkId { get; set; }
		public bool IsPosted { get; set; }
	}
}
