using System.Net;

namespace Installer.Client.ApiClient
{
	/// <summary>
	///     Response object from the API.
	/// </summary>
	/// <typeparam name="T">Response type.</typeparam>
	public class ApiResult<T>
	{
		/// <summary>
		///     Response value object.
		/// </summary>
		public T? Value { get; set; }

		/// <summary>
		///     Response result type code.
		/// </summary>
		public ResultType Code { get; set; } = ResultType.Ok;
	}

	/// <summary>
	///     Static utility for generating response objects.
	/// </summary>
	public static class ApiResult
	{
		/// <summary>
		///     Generates a response object from an HTTP status code.
		/// </summary>
		/// <param name="status">HTTP Status Code.</param>
		/// <typeparam name="T">Response type.</typeparam>
		/// <returns>API Response with error.</returns>
		public static ApiResult<T> CreateFromHttp<T>(HttpStatusCode status = HttpStatusCode.OK)
		{
			// The value is always default here; only Code carries the outcome.
			return new ApiResult<T>
				{ Value = default(T), Code = Utilities.GetError(status) };
		}

		/// <summary>
		///     Generates a response object from an object.
		/// </summary>
		/// <param name="obj">Object to response with.</param>
		/// <param name="type">Result type code.</param>
		/// <typeparam name="T">Object response type.</typeparam>
		/// <returns>API Response.</returns>
		public static ApiResult<T> Create<T>(T? obj, ResultType type = ResultType.Ok)
		{
			return new ApiResult<T> { Value = obj, Code = type };
		}
	}

	/// <summary>
	///     Result type options for responses.
	/// </summary>
	public enum ResultType
	{
		/// <summary>
		/// Empty is 200, the same number as the HTTP status code OK, while Ok is 0 and Error is 1;
		/// compare codes by name, never by HTTP number.
		/// </summary>
		Ok, Error, Empty = 200, Unauthenticated = 401, NotFound = 404
	}
}
