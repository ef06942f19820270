using System;
using System.Threading.Tasks;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;
using Sharpunits.Serialization;

namespace Installer.Client.ApiClient
{
	/// <summary>
	///     Methods for interacting with the Product API.
	/// </summary>
	public static class ApiProduct
	{
		/// <summary>
		///     Checks if a product exists.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>If the product exists.</returns>
		public static async Task<bool> Exists(Guid productId, Connection conn)
		{
			// Only an Ok code counts as existing; an Empty reply (status 200 with no body) gives
			// false.
			return (await GetProduct(productId, conn)).Code == ResultType.Ok;
		}

		/// <summary>
		///     Creates a product on the API.
		/// </summary>
		/// <param name="product">Product request object.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Created product or an error result.</returns>
		public static async Task<ApiResult<ProductResponse>> CreateProduct(CreateProductRequest product, Connection conn)
		{
			RestRequest req = new("product/create", Method.Post);

			// The request object is serialised as JSON and sent as the body with a JSON content
			// type.
			Utilities.AddJsonToRequest(req, product);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ProductResponse>(response);
		}

		/// <summary>
		///     Adds a product relation to the API.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="neededId">Related product ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>True if successful, otherwise an error result.</returns>
		public static async Task<ApiResult<bool>> RelateProduct(Guid productId, Guid neededId, Connection conn)
		{
			// Both IDs go in the path in this order: the product first, then the product it needs.
			RestRequest req = new($"product/relate/{productId}/{neededId}", Method.Post);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///     Removes a product relation from the API.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="neededId">Related product ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>True if successful, otherwise an error result.</returns>
		public static async Task<ApiResult<bool>> UnrelateProduct(Guid productId, Guid neededId, Connection conn)
		{
			// This also uses POST, not DELETE; the IDs keep the same order as in RelateProduct.
			RestRequest req = new($"product/unrelate/{productId}/{neededId}", Method.Post);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///     Gets a product from the API.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Product or error response.</returns>
		public static async Task<ApiResult<ProductResponse>> GetProduct(Guid productId, Connection conn)
		{
			// A 404 maps to NotFound, which lets Exists tell a missing product apart from other
			// errors.
			RestRequest req = new($"product/get/{productId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ProductResponse>(response);
		}

		/// <summary>
		///     Gets all products from the API.
		/// </summary>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of products or error response.</returns>
		public static async Task<ApiResult<List<ProductResponse>>> GetAllProducts(Connection conn)
		{
			// "all" is a literal path segment, not an ID.
			RestRequest req = new("product/get/all");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<ProductResponse>>(response);
		}

		/// <summary>
		///     Delete a product from the API.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success.</returns>
		public static async Task<ApiResult<bool>> DeleteProduct(Guid productId, Connection conn)
		{
			// The result is true for status 200 or 202 only.
			RestRequest req = new($"product/delete/{productId}", Method.Delete);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///     Gets a list of product releases.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of releases or error response.</returns>
		public static async Task<ApiResult<List<ReleaseResponse>>> GetReleases(Guid productId, Connection conn)
		{
			// Releases are fetched by product ID here; ApiVersion.GetReleases fetches them by
			// version ID.
			RestRequest req = new($"product/get/releases/{productId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<ReleaseResponse>>(response);
		}

		/// <summary>
		///     Gets a list of product version IDs.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of version IDs or error response.</returns>
		public static async Task<ApiResult<IEnumerable<Guid>>> GetVersions(Guid productId, Connection conn)
		{
			// The reply is deserialised as bare Guids, not full version objects.
			RestRequest req = new($"product/get/versions/{productId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<IEnumerable<Guid>>(response);
		}

		/// <summary>
		///     Gets the current version of a product on a channel.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="channelId">Channel ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Version or error response.</returns>
		public static async Task<ApiResult<ProductVersionResponse>> GetCurrent(Guid productId, Guid channelId, Connection conn)
		{
			// The product ID comes before the channel ID in the path.
			RestRequest req = new($"product/get/current/{productId}/{channelId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ProductVersionResponse>(response);
		}
	}
}
