namespace Installer.Models.Responses
{
	/// <summary>
	///     A newer version on offer.
	/// </summary>
	public class GetUpdateResponse
	{
		/// <summary>
		///     Version ID.
		/// </summary>
		public Guid VersionId { get; set; }

		/// <summary>
		///     Version name.
		/// </summary>
		public string Version { get; set; } = string.Empty;
	}
}
