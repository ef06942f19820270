using System;
using System.Threading.Tasks;
using Installer.Models.Responses;
using RestSharp;

namespace Installer.Client.ApiClient
{
	/// <summary>
	///     Methods for interacting with the Access API.
	/// </summary>
	public static class ApiAccess
	{
		/// <summary>
		///     Checks if an access code exists.
		/// </summary>
		/// <param name="accessCodeId">Access Code ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>If the access code exists.</returns>
		public static async Task<bool> Exists(Guid accessCodeId, Connection conn)
		{
			// Only an Ok code counts as existing; an Empty reply (status 200 with no body), a
			// missing code and a failed call all give false.
			return (await GetAccessCode(accessCodeId, conn)).Code == ResultType.Ok;
		}

		/// <summary>
		///     Gets an access code from the API
		/// </summary>
		/// <param name="accessCodeId">Access Code ID</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Access Code or error response.</returns>
		public static async Task<ApiResult<AccessCodeResponse>> GetAccessCode(Guid accessCodeId, Connection conn)
		{
			// The request carries no method argument, so it goes out as a GET.
			RestRequest req = new($"access/get/{accessCodeId}");

			// Every call builds a fresh client that carries the API key header from conn.
			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<AccessCodeResponse>(response);
		}

		/// <summary>
		///     Gets all active access codes from the API.
		/// </summary>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of access codes or error response.</returns>
		public static async Task<ApiResult<List<AccessCodeResponse>>> GetAllAccessCodes(Connection conn)
		{
			// This is a literal path, so a lookup by ID cannot reach it.
			RestRequest req = new("access/get/all");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<AccessCodeResponse>>(response);
		}

		/// <summary>
		///     Creates an access code on the API.
		/// </summary>
		/// <param name="code">Access code request object.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Created access code or an error result.</returns>
		public static async Task<ApiResult<AccessCodeResponse>> CreateAccessCode(AccessCodeResponse code, Connection conn)
		{
			RestRequest req = new("access/create", Method.Post);

			// The code object is serialised as JSON into the request body.
			Utilities.AddJsonToRequest(req, code);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<AccessCodeResponse>(response);
		}

		/// <summary>
		///     Delete an access code from the API.
		/// </summary>
		/// <param name="accessCodeId">Access code ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success.</returns>
		public static async Task<ApiResult<bool>> DeleteAccessCode(Guid accessCodeId, Connection conn)
		{
			// The result is true for status 200 or 202 only; any other status maps to an error
			// code.
			RestRequest req = new($"access/delete/{accessCodeId}", Method.Delete);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}
	}
}
