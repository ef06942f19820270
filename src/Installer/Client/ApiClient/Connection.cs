namespace Installer.Client.ApiClient
{
	/// <summary>
	///     API Connection
	/// </summary>
	public class Connection
	{
		/// <summary>
		///     API Connection Url.
		/// </summary>
		public string Url { get; set; } = string.Empty;

		/// <summary>
		///     The API Key to access the API.
		/// </summary>
		public string ApiKey { get; set; } = string.Empty;
	}
}
