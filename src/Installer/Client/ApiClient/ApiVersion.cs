using System;
using System.Threading.Tasks;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;
using Sharpunits.Serialization;

namespace Installer.Client.ApiClient
{
	/// <summary>
	///		Methods for interacting with the Version API.
	/// </summary>
	public static class ApiVersion
	{
		/// <summary>
		///		Checks if a version exists.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>If the version exists.</returns>
		public static async Task<bool> Exists(Guid versionId, Connection conn)
		{
			// Only an Ok code counts as existing; an Empty reply (status 200 with no body) gives
			// false.
			return (await GetVersion(versionId, conn)).Code == ResultType.Ok;
		}

		/// <summary>
		///     Gets a version from the API.
		/// </summary>
		/// <param name="versionId">Version ID</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Version or error response.</returns>
		public static async Task<ApiResult<ProductVersionResponse>> GetVersion(Guid versionId, Connection conn)
		{
			RestRequest req = new($"version/get/{versionId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ProductVersionResponse>(response);
		}

		/// <summary>
		///     Gets a product related to a version from the API.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Product or error response.</returns>
		public static async Task<ApiResult<ProductResponse>> GetVersionProduct(Guid versionId, Connection conn)
		{
			// The product segment comes after the version ID in the path.
			RestRequest req = new($"version/get/{versionId}/product");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ProductResponse>(response);
		}

		/// <summary>
		///     Gets all versions from the API.
		/// </summary>
		/// <param name="conn">API Connection.</param>
		/// <param name="archived">Includes archived versions.</param>
		/// <returns>List of versions or error response.</returns>
		public static async Task<ApiResult<List<ProductVersionResponse>>> GetAllVersions(Connection conn, bool archived = false)
		{
			RestRequest req = new("version/get/all");
			// The query parameter is always sent, so false is passed explicitly rather than left
			// out.
			req.AddQueryParameter("archived", archived);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<ProductVersionResponse>>(response);
		}

		/// <summary>
		///     Logs the installation of a version.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="channelId">Channel ID.</param>
		/// <param name="machineId">Machine ID.</param>
		/// <param name="conn">API Connection.</param>
		public static async Task LogInstallation(Guid versionId, Guid channelId, Guid machineId, Connection conn)
		{
			RestRequest req = new("version/log/install", Method.Post);

			// All IDs go in the query string, and the request has no body.
			req.AddQueryParameter("versionId", versionId);
			req.AddQueryParameter("channelId", channelId);
			req.AddQueryParameter("machineId", machineId);

			// The response is thrown away, so a failed log call cannot be seen by the caller.
			await Utilities.ExecuteAsync(req, conn);
		}

		/// <summary>
		///     Logs the update of a version.
		/// </summary>
		/// <param name="currVersionId">Current Version ID.</param>
		/// <param name="newVersionId">New Version ID.</param>
		/// <param name="channelId">Channel ID.</param>
		/// <param name="machineId">Machine ID.</param>
		/// <param name="conn">API Connection.</param>
		public static async Task LogUpdate(Guid currVersionId, Guid newVersionId, Guid channelId, Guid machineId,
			Connection conn)
		{
			RestRequest req = new("version/log/update", Method.Post);

			// Both the old and the new version ID are sent, in the query string.
			req.AddQueryParameter("currVersionId", currVersionId);
			req.AddQueryParameter("newVersionId", newVersionId);
			req.AddQueryParameter("channelId", channelId);
			req.AddQueryParameter("machineId", machineId);

			// The response is thrown away, so a failed log call is silent.
			await Utilities.ExecuteAsync(req, conn);
		}

		/// <summary>
		///     Creates a version on the API.
		/// </summary>
		/// <param name="version">Version request object.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Created version or an error result.</returns>
		public static async Task<ApiResult<ProductVersionResponse>> CreateVersion(CreateVersionRequest version, Connection conn)
		{
			RestRequest req = new("version/create", Method.Post);

			// The request object is serialised as JSON into the body.
			Utilities.AddJsonToRequest(req, version);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ProductVersionResponse>(response);
		}

		/// <summary>
		///     Delete a version from the API.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success.</returns>
		public static async Task<ApiResult<bool>> DeleteVersion(Guid versionId, Connection conn)
		{
			// The result is true for status 200 or 202 only.
			RestRequest req = new($"version/delete/{versionId}", Method.Delete);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///     Gets a list of version releases.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of releases or error response.</returns>
		public static async Task<ApiResult<List<ReleaseResponse>>> GetReleases(Guid versionId, Connection conn)
		{
			// Releases are fetched by version ID here, not by product ID.
			RestRequest req = new($"version/get/releases/{versionId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<ReleaseResponse>>(response);
		}

		/// <summary>
		///     Releases a version on a channel.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="channelId">Channel ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Release or error response.</returns>
		public static async Task<ApiResult<ReleaseResponse>> Release(Guid versionId, Guid channelId, Connection conn)
		{
			// The version ID comes before the channel ID in the path.
			RestRequest req = new($"version/release/{versionId}/{channelId}", Method.Post);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<ReleaseResponse>(response);
		}

		/// <summary>
		///		Gets the channels a version has been released on.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of channels or error response.</returns>
		public static async Task<ApiResult<List<ChannelResponse>>> GetChannels(Guid versionId, Connection conn)
		{
			// The reply lists the channels this version is released on.
			RestRequest req = new($"version/get/channels/{versionId}");
			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<ChannelResponse>>(response);
		}

		/// <summary>
		///     Gets a version file from the API.
		/// </summary>
		/// <param name="versionId">Version ID</param>
		/// <param name="dir">File directory.</param>
		/// <param name="name">File name.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>File or error response.</returns>
		public static async Task<ApiResult<FileResponse>> GetFile(Guid versionId, string dir, string name, Connection conn)
		{
			// No method is given, so this is a GET.
			RestRequest req = new($"version/file/get/{versionId}");
			// On a GET, AddParameter places directory and name in the query string.
			req.AddParameter("directory", dir);
			req.AddParameter("name", name);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<FileResponse>(response);
		}

		/// <summary>
		///     Gets all files of a version from the API.
		/// </summary>
		/// <param name="versionId">Version ID</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of files or error response.</returns>
		public static async Task<ApiResult<List<FileResponse>>> GetAllFiles(Guid versionId, Connection conn)
		{
			RestRequest req = new($"version/file/get/all/{versionId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<FileResponse>>(response);
		}

		/// <summary>
		///     Copies a file from one version to another on the API.
		/// </summary>
		/// <param name="fromId">Version ID to copy from</param>
		/// <param name="toId">Version ID to copy to</param>
		/// <param name="directory">File directory.</param>
		/// <param name="name">File name.</param>
		/// <param name="hash">File hash.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success or error response.</returns>
		public static async Task<ApiResult<bool>> CopyFile(Guid fromId, Guid toId, string directory, string name, string hash, Connection conn)
		{
			// The source version ID comes first and the target version ID second.
			RestRequest req = new($"version/file/copy/{fromId}/{toId}", Method.Post);
			req.AddQueryParameter("name", name);
			req.AddQueryParameter("directory", directory);
			// The hash travels with the name and directory in the query string.
			req.AddQueryParameter("hash", hash);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///     Uploads a file of a version to the API.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="directory">File directory.</param>
		/// <param name="file">File.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success or error response.</returns>
		public static async Task<ApiResult<string>> AddFile(Guid versionId, string directory, string file, Connection conn)
		{
			RestRequest req = new($"version/file/upload/{versionId}", Method.Post);
			// file is a local path, which is sent as multipart form data under the field name
			// "file".
			req.AddFile("file", file);
			req.AddQueryParameter("directory", directory);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			// On success the reply body is deserialised as a JSON string.
			return Utilities.ParseJSONResult<string>(response);
		}

		/// <summary>
		///     Creates an archive of a version's files on the API.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success or error response.</returns>
		public static async Task<ApiResult<bool>> CreateVersionArchive(Guid versionId, Connection conn)
		{
			// The archive is built on the server; DownloadVersionAsync later fetches it from the
			// archive path.
			RestRequest req = new($"version/file/create/archive/{versionId}", Method.Post);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}
		
		/// <summary>
		///     Removes orphan files from the API.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success or error response.</returns>
		public static async Task<ApiResult<bool>> PurgeFiles(Guid versionId, Connection conn)
		{
			// This method and PurgeFilesAsync send the same request.
			RestRequest req = new($"version/file/purge/{versionId}", Method.Delete);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///     Removes orphan files from the API.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success or error response.</returns>
		public static async Task<ApiResult<bool>> PurgeFilesAsync(Guid versionId, Connection conn)
		{
			RestRequest req = new($"version/file/purge/{versionId}", Method.Delete);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///		Deletes all files from a version.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success or error response.</returns>
		public static async Task<ApiResult<bool>> DeleteFiles(Guid versionId, Connection conn)
		{
			// This removes every file of the version, unlike DeleteFile, which removes one.
			RestRequest req = new($"version/file/delete/all/{versionId}", Method.Delete);
			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}

		/// <summary>
		///     Deletes a version file from the API.
		/// </summary>
		/// <param name="versionId">Version ID</param>
		/// <param name="dir">Directory.</param>
		/// <param name="name">File name.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Success or error response.</returns>
		public static async Task<ApiResult<bool>> DeleteFile(Guid versionId, string dir, string name, Connection conn)
		{
			RestRequest req = new($"version/file/delete/{versionId}", Method.Delete);
			// The file name is sent under the key "file", not "name" as in GetFile.
			req.AddParameter("file", name);
			req.AddParameter("directory", dir);

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseBoolResult(response);
		}


		/// <summary>
		///     Gets new, changed, and deleted files from another version.
		/// </summary>
		/// <param name="oldVersionId">Version ID</param>
		/// <param name="newVersionId">Version ID.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>List of files or error response.</returns>
		public static async Task<ApiResult<List<FileResponse>>> Compare(Guid oldVersionId, Guid newVersionId, Connection conn)
		{
			// The old version ID comes first; swapping the two reverses which files count as new
			// and which as deleted.
			RestRequest req = new($"version/compare/{oldVersionId}/{newVersionId}");

			RestResponse response = await Utilities.ExecuteAsync(req, conn);
			return Utilities.ParseJSONResult<List<FileResponse>>(response);
		}

		/// <summary>
		///     Downloads a file from the API for a specific version ID.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="file">File data.</param>
		/// <param name="path">File path.</param>
		/// <param name="conn">API Connection.</param>
		public static async Task DownloadFileAsync(Guid versionId, FileResponse file, string path, Connection conn)
		{
			RestRequest req = new($"version/file/download/{versionId}");
			// This endpoint names the directory parameter "dir", not "directory".
			req.AddParameter("name", file.Name);

			// An empty directory is left out of the request entirely; a null directory is not
			// equal to "" and is still added.
			if (file.Directory != "") req.AddParameter("dir", file.Directory);

			// An existing file at path is truncated, so a shorter download leaves no old bytes.
			await Utilities.DownloadFileAsync(path, req, conn);
		}

		/// <summary>
		///     Downloads a version from the API.
		/// </summary>
		/// <param name="versionId">Version ID.</param>
		/// <param name="path">File path.</param>
		/// <param name="conn">API Connection.</param>
		/// <param name="progress">Progress Reporter</param>
		public static async Task<bool> DownloadVersionAsync(Guid versionId, string path, Connection conn, IProgress<Models.ProgressData> progress)
		{
			// The path is relative; the helper adds the "api/" prefix to it.
			return await Utilities.DownloadWithProgressAsync($"version/file/download/archive/{versionId}", path, conn, progress);
		}
	}
}
