/*
 * Pairs an ApiError with a human-readable description, which is also its string form.
 */
namespace GardaRia.Models.API
{
	using System;

	public struct ApiExplainedError
	{
		public ApiError ApiError { get; }
		public string Description { get; }

		public ApiExplainedError(ApiError apiError, string description)
		{
			this.ApiError = apiError;
			// A null description throws at construction instead of surfacing later in ToString.
			this.Description = description ?? throw new ArgumentNullException(nameof(description));
		}

		public override string ToString() => Description;
	}
}
