/*
 * Trial length in days.
 */
namespace GardaRia.Models.API
{
	public class TrialResponseModel
	{
		public int Days { get; set; }
	}
}
