using System;
using System.Threading.Tasks;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;
using Sharpunits.Serialization;

namespace Installer.Client.ApiClient
{
	/// <summary>
	///     Methods for interacting with the Channel API.
	/// </summary>
	public static class ApiChannel
	{
		/// <summary>
		///     Checks if a channel exists.
		/// </summary>
		/// <param name="channelId">Channel ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>If the channel exists.</returns>
		public static async Task<bool> Exists(Guid channelId, Connection conn)
		{
			// Only an Ok code counts as existing; an Empty reply (status 200 with no body) gives
			// false.
			return (await GetChannel(channelId, conn)).Code == ResultType.Ok;
		}

		/// <summary>
		///     Gets a channel from the API.
		/// </summary>
		/// <param name="channelId">Channel ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Channel or error response.</returns>
		public static async Task<ApiResult<ChannelResponse>> GetChannel(Guid channelId, Connection conn)
		{
			// The ID goes into the path in its default Guid text form.
			RestRequest req = new($"channel/get/{channelId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ChannelResponse>(response);
		}

		/// <summary>
		///     Gets all channels from the API.
		/// </summary>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of channels or error response.</returns>
		public static async Task<ApiResult<List<ChannelResponse>>> GetAllChannels(Connection conn)
		{
			RestRequest req = new("channel/get/all");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<ChannelResponse>>(response);
		}

		/// <summary>
		///     Creates a channel on the API.
		/// </summary>
		/// <param name="channel">Channel request object.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Created channel or an error result.</returns>
		public static async Task<ApiResult<ChannelResponse>> CreateChannel(CreateChannelRequest channel, Connection conn)
		{
			RestRequest req = new("channel/create", Method.Post);

			// This path uses AddJsonBody with the serialised text, not AddJsonToRequest like the
			// other create calls, so the body is set by a different RestSharp overload.
			var json = Json.Serialize(channel);
			req.AddJsonBody(json);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ChannelResponse>(response);
		}

		/// <summary>
		///     Delete a channel from the API.
		/// </summary>
		/// <param name="channelId">Channel ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success.</returns>
		public static async Task<ApiResult<bool>> DeleteChannel(Guid channelId, Connection conn)
		{
			// Like the other delete calls, this one sends DELETE.
			RestRequest req = new($"channel/delete/{channelId}", Method.Delete);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///     Gets all current versions of all products.
		/// </summary>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of versions paired with products or error response.</returns>
		public static async Task<ApiResult<List<ProductVersionResponse>>> GetAllCurrentVersions(Connection conn)
		{
			// The result covers every channel; GetCurrentVersions narrows it to one.
			RestRequest req = new("channel/get/versions/all");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<ProductVersionResponse>>(response);
		}

		/// <summary>
		///     Gets all current versions of all products from a specific channel.
		/// </summary>
		/// <param name="channelId">Channel ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of versions paired with products or error response.</returns>
		public static async Task<ApiResult<List<ProductVersionResponse>>> GetCurrentVersions(Guid channelId, Connection conn)
		{
			// Each list item pairs a version with its product.
			RestRequest req = new($"channel/get/versions/{channelId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<ProductVersionResponse>>(response);
		}
	}
}
