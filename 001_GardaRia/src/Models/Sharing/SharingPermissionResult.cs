/*
 * Outcome of asking for sharing permission: either obtained, or failed with a message.
 */
namespace GardaRia.Models.Sharing
{
	using System;

	public sealed class SharingPermissionResult
	{
		public bool Obtained { get; }
		public string ErrorMessage { get; }

		private SharingPermissionResult(bool obtained, string error)
		{
			// A failure must carry a non-empty message, so Failed(null) and Failed("") throw. OK
			// has a null message.
			if (!obtained && string.IsNullOrEmpty(error))
				throw new ArgumentException("Must be non-empty string", nameof(error));

			Obtained = obtained;
			ErrorMessage = error;
		}

		public static SharingPermissionResult OK() => new SharingPermissionResult(true, null);
		public static SharingPermissionResult Failed(string error) => new SharingPermissionResult(false, error);
	}
}
