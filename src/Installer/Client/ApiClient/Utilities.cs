using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RestSharp;
using Installer.Models;
using Sharpunits.Serialization;

namespace Installer.Client.ApiClient
{
	/// <summary>
	///     Utilities for the API.
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Every request sends the key under this header name.
		/// </summary>
		private const string ApiKeyName = "apiKey";

		/// <summary>
		///     Generates a rest client.
		/// </summary>
		/// <param name="conn">API Connection.</param>
		/// <returns>The built rest client.</returns>
		public static RestClient GetClient(Connection conn)
		{
			// A new client is made on every call; the caller disposes it.
			RestClient restClient = new(conn.Url);
			restClient.AddDefaultHeader(ApiKeyName, conn.ApiKey);

			return restClient;
		}

		/// <summary>
		///     Adds JSON to a request.
		/// </summary>
		/// <param name="req">Request object.</param>
		/// <param name="obj">JSON serializable object.</param>
		/// <typeparam name="T">Object type.</typeparam>
		public static void AddJsonToRequest<T>(RestRequest req, T obj)
		{
			var json = Json.Serialize(obj);
			// The JSON content type is set here, whatever the object's type.
			req.AddStringBody(json, DataFormat.Json);
		}

		/// <summary>
		///     Executes a request with a rest client.
		/// </summary>
		/// <param name="request">Request object.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Rest client response.</returns>
		public static RestResponse Execute(RestRequest request, Connection conn)
		{
			using RestClient client = GetClient(conn);

			// Sync request.
			return client.ExecuteAsync(request).GetAwaiter().GetResult();
		}

		/// <summary>
		///     Executes an async request with a rest client.
		/// </summary>
		/// <param name="request">Request object.</param>
		/// <param name="conn">API Connection.</param>
		/// <returns>Rest client response.</returns>
		public static async Task<RestResponse> ExecuteAsync(RestRequest request, Connection conn)
		{
			using RestClient client = GetClient(conn);
			// A failed transport returns a response rather than throwing, and its status code then
			// maps to an error.
			return await client.ExecuteAsync(request);
		}

		/// <summary>
		///     Downloads a file from the server.
		/// </summary>
		/// <param name="path">File path.</param>
		/// <param name="request">Request object.</param>
		/// <param name="conn">API Connection.</param>
		public static void DownloadFile(string path, RestRequest request, Connection conn)
		{
			using RestClient client = GetClient(conn);

			// Blocks the calling thread until the download stream is ready. A failed request gives
			// no stream and throws here, before the file at path is touched.
			using Stream stream = client.DownloadStreamAsync(request).GetAwaiter().GetResult()
				?? throw new HttpRequestException($"The download of {request.Resource} failed.");

			using FileStream writer = File.Create(path);
			stream.CopyTo(writer);
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		///     Downloads a file from the server.
		/// </summary>
		/// <param name="path">File path.</param>
		/// <param name="request">Request object.</param>
		/// <param name="conn">API Connection.</param>
		public static async Task DownloadFileAsync(string path, RestRequest request, Connection conn)
		{
			using RestClient client = GetClient(conn);

			using Stream? download = await client.DownloadStreamAsync(request);

			// When the stream is null, the file at path is left unchanged.
			if (download != null)
			{
				using FileStream writer = File.Create(path);
				// This copy is synchronous inside the async method.
				download.CopyTo(writer);
				writer.Flush();
				writer.Close();
			}
		}
		
		/// <summary>
		///     Downloads a file from the server.
		/// </summary>
		/// <param name="uri">Request path relative to the API.</param>
		/// <param name="path">File path.</param>
		/// <param name="conn">API Connection.</param>
		/// <param name="progress">Progress reporter</param>
		public static async Task<bool> DownloadWithProgressAsync(string uri, string path, Connection conn, IProgress<ProgressData> progress)
		{
			// Unlike the other helpers, this one uses HttpClient so it can read the body as it
			// arrives.
			using HttpClient client = new HttpClient()
			{
				BaseAddress = new Uri(conn.Url)
			};

			// The header name matches the one used by the RestSharp path.
			client.DefaultRequestHeaders.Add(ApiKeyName, conn.ApiKey);

			using FileStream writer = File.Create(path);

			// ResponseHeadersRead returns once the headers arrive, so the body streams in instead
			// of being buffered whole.
			using HttpResponseMessage download = await client.GetAsync($"api/{uri}", HttpCompletionOption.ResponseHeadersRead);

			// ContentLength is null when the server omits it; the reported total is then 0.
			var length = download.Content.Headers.ContentLength;

			if (download.IsSuccessStatusCode)
			{
				using (Stream stream = await download.Content.ReadAsStreamAsync())
				{
					// Reads are done in 64 KiB chunks.
					var buffer = new byte[65536];
					long pos = 0;
					int len;

					while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						pos += len;
						// Sizes are reported in whole megabytes of 1,000,000 bytes, e.g. 2,500,000
						// bytes read of 10,000,000 reports 2 of 10. Progress is reported before
						// the chunk is written.
						progress.Report(new ProgressData((int) (pos / 1000000), (int) ((length ?? 0) / 1000000), ""));
						writer.Write(buffer, 0, len);
					}
				}

				writer.Flush();
				writer.Close();

				// This checks only that the file exists; it does not compare the byte count with
				// length.
				return File.Exists(path);
			}

			// On a non-success status the partial file is closed and deleted.
			writer.Close();
			File.Delete(path);

			return false;
		}

		/// <summary>
		///     Parses a response for a boolean response.
		/// </summary>
		/// <param name="response">Response object.</param>
		/// <returns>The result object containing the response or error code.</returns>
		public static ApiResult<bool> ParseBoolResult(RestResponse response)
		{
			// 202 also counts as success, and any response body is ignored.
			if (response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Accepted)
				return ApiResult.Create(true);

			// Error out otherwise.
			return ApiResult.CreateFromHttp<bool>(response.StatusCode);
		}

		/// <summary>
		///     Parses a response for a JSON serializable object.
		/// </summary>
		/// <param name="response">Response object.</param>
		/// <typeparam name="T">Object type.</typeparam>
		/// <returns>The result object containing the response or error code.</returns>
		public static ApiResult<T> ParseJSONResult<T>(RestResponse response)
		{
			// A 200 with an empty body gives Empty and a default value, instead of deserialising
			// an empty string.
			if (response.StatusCode == HttpStatusCode.OK && response.ContentLength == 0)
				return ApiResult.Create<T>(default(T), ResultType.Empty);

			// An unknown or missing ContentLength skips the check above and falls through to
			// deserialising.
			return response.StatusCode == HttpStatusCode.OK
				? ApiResult.Create(Json.Deserialize<T>(response.Content), ResultType.Ok)
				: ApiResult.CreateFromHttp<T>(response.StatusCode);
		}

		/// <summary>
		///     Gets the error code from a status code.
		/// </summary>
		/// <param name="statusCode">Response status code.</param>
		/// <returns>Result type from the status code.</returns>
		public static ResultType GetError(HttpStatusCode statusCode)
		{
			switch (statusCode)
			{
				// Only 401 and 404 get their own codes; every other status becomes Error.
				case HttpStatusCode.Unauthorized:
					return ResultType.Unauthenticated;
				case HttpStatusCode.NotFound:
					return ResultType.NotFound;
				default:
					return ResultType.Error;
			}
		}

		/// <summary>
		///     Gets the api key from the environment variable UPDATECTL_API_KEY.
		/// </summary>
		/// <returns>The environment variable or an empty string.</returns>
		public static string GetApiKey()
		{
			// The user scope is read first, then the process, then the machine; the first one that
			// is set wins.
			var key = GetEnvKey(EnvironmentVariableTarget.User);
			key ??= GetEnvKey(EnvironmentVariableTarget.Process);
			key ??= GetEnvKey(EnvironmentVariableTarget.Machine);

			// When no scope has the variable, an empty string is returned.
			return key ?? "";
		}

		/// <summary>
		///     Returns the environment key for a specific variable target.
		/// </summary>
		/// <param name="target">Environment variable target.</param>
		/// <returns>Environment variable.</returns>
		private static string? GetEnvKey(EnvironmentVariableTarget target)
		{
			return Environment.GetEnvironmentVariable("UPDATECTL_API_KEY", target);
		}
	}
}
