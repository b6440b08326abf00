/*
 * Holds the JSON "Errors" and "Inputs" arrays that response models inherit. Both are optional, and
 * HasErrors reports whether either was present.
 */
namespace GardaRia.Models.API
{
	using Newtonsoft.Json;

	public abstract class ErrorResonseModelBase
	{
		[JsonProperty("Errors", Required = Required.Default)]
		public string[] Errors { get; set; }

		[JsonProperty("Inputs", Required = Required.Default)]
		public InputErrorResponseModel[] Inputs { get; set; }

		[JsonIgnore]
		public bool HasErrors => Errors != null || Inputs != null;
	}
}
