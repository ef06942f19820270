namespace Installer.Models.Requests
{
	/// <summary>
	///     Request to check for an update.
	/// </summary>
	public class GetUpdateRequest
	{
		/// <summary>
		///     Product ID.
		/// </summary>
		public Guid ProductId { get; set; }

		/// <summary>
		///     Channel ID.
		/// </summary>
		public Guid ChannelId { get; set; }

		/// <summary>
		///     ID of the version installed now; Guid.Empty when none is.
		/// </summary>
		public Guid VersionId { get; set; }
	}
}
