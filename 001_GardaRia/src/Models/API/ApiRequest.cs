/*
 * Describes one HTTP call: its method, URI, optional timeout, header-style metadata and a typed
 * body. The anonymous flag is fixed at construction, and it blocks setting AuthToken.
 */
namespace GardaRia.Models.API
{
	using System;
	using System.Net.Http;

	public class ApiRequest<T> where T : class, new()
	{
		public HttpMethod Method { get; set; }
		public Uri Uri { get; set; }
		public TimeSpan? Timeout { get; set; }

		public string AuthToken
		{
			get => _authToken;
			set
			{
				if (IsAnonymous)
					throw new InvalidOperationException($"{nameof(AuthToken)} cannot be set if {nameof(IsAnonymous)} is true");

				_authToken = value;
			}
		}

		/// <summary>
		/// Defaults to the local time at which this object is created, not the time the request is
		/// sent.
		/// </summary>
		public DateTimeOffset? IfModifiedSince { get; set; } = DateTimeOffset.Now;
		public string Accept { get; set; }
		public string ApiVersion { get; set; }
		public string ApplicationVersion { get; set; }
		public string RuntimePlatform { get; set; }

		public T RequestBody
		{
			get;
			set;
		}

		public bool IsAnonymous { get; }

		public ApiRequest(bool anonymous)
		{
			IsAnonymous = anonymous;
		}

		/// <summary>
		/// Leaves IsAnonymous false, so AuthToken may be set.
		/// </summary>
		public ApiRequest()
		{
		}

		private string _authToken;
	}
}
