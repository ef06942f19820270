namespace Installer.Models.Responses
{
	/// <summary>
	///     A release of a version on a channel.
	/// </summary>
	public class ReleaseResponse
	{
		/// <summary>
		///     Version ID.
		/// </summary>
		public Guid VersionId { get; set; }

		/// <summary>
		///     Channel ID.
		/// </summary>
		public Guid ChannelId { get; set; }

		/// <summary>
		///     Release date.
		/// </summary>
		public DateTime Date { get; set; }
	}
}
