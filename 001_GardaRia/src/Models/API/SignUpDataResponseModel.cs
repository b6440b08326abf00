/*
 * Sign-up reference data: the timezones, the trial length and the industries.
 */
namespace GardaRia.Models.API
{
	using System.Collections.Generic;

	public class SignUpDataResponseModel 
	{
		public IReadOnlyCollection<TimezonesResponseModel> TimeZones { get; set; }
		public TrialResponseModel Trial { get; set; }
		public IReadOnlyCollection<IndustryResponseModel> Industries { get; set; }
	}
}
