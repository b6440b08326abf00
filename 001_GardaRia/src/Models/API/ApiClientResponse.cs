/*
 * Carries an operation's outcome as a data value and an error value, either of which may be
 * absent. Absent means equal to the type's default. HasError, HasData and IsOk work out the state
 * from those two fields. The one-type-argument subclass fixes the error type to a nullable
 * ApiError.
 */
namespace GardaRia.Models.API
{
	using System.Collections.Generic;

	public class ApiClientResponse<TData, TError>
	{
		public TData Data => this._data;

		public TError Error => this._error;

		public ApiClientResponse(TData data, TError error)
		{
			this._data = data;
			this._error = error;
		}

		public ApiClientResponse(TData data)
		{
			this._data = data;
			this._error = default(TError);
		}

		public ApiClientResponse(TError error)
		{
			this._data = default(TData);
			this._error = error;
		}

		/// <summary>
		/// For the nullable ApiError used by the subclass, the default is null, so any non-null
		/// error counts as an error.
		/// </summary>
		public bool HasError => !EqualityComparer<TError>.Default.Equals(Error, default(TError));

		public bool HasData
		{
			get
			{
				// 'Unit' has no value and serves as plain 'void'
				if (typeof(TData) == typeof(Unit)) return true;

				// A value-type payload equal to its default counts as absent, so a bool Data of
				// false gives HasData false.
				return !EqualityComparer<TData>.Default.Equals(Data, default(TData));
			}
		}

		/// <summary>
		/// True only when data is present and no error is set; a response that carries both is not
		/// OK.
		/// </summary>
		public bool IsOk => HasData && !HasError;

		private readonly TData _data;
		private readonly TError _error;
	}

	public sealed class ApiClientResponse<TData> : ApiClientResponse<TData, ApiError?>
	{
		public ApiClientResponse(TData data, ApiError? error) : base(data, error)
		{
		}

		public ApiClientResponse(TData data) : base(data)
		{
		}

		public ApiClientResponse(ApiError? error) : base(error)
		{
		}
	}
}
