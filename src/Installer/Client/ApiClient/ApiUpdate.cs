using System.Threading.Tasks;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;

namespace Installer.Client.ApiClient
{
	/// <summary>
	///     Methods for interacting with the Update API.
	/// </summary>
	public static class ApiUpdate
	{
		/// <summary>
		///     Checks for an available update.
		/// </summary>
		/// <param name="uReq">Update request object.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Update information or an error result.</returns>
		public static async Task<ApiResult<GetUpdateResponse>> CheckUpdate(GetUpdateRequest uReq, Connection conn)
		{
			// An update check uses POST because the request object travels in the body.
			RestRequest req = new("update/get/update", Method.Post);

			// The request object is serialised as JSON into the body.
			Utilities.AddJsonToRequest(req, uReq);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<GetUpdateResponse>(response);
		}
	}
}
