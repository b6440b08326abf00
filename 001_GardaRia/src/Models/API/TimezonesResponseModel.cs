/*
 * One timezone option with an id, a display name and its UTC offset.
 */
namespace GardaRia.Models.API
{
	using System;

	public class TimezonesResponseModel
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public TimeSpan UtcOffset { get; set; }
	}
}
