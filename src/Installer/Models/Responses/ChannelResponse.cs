namespace Installer.Models.Responses
{
	/// <summary>
	///     A channel.
	/// </summary>
	public class ChannelResponse
	{
		/// <summary>
		///     Channel ID.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		///     Channel name.
		/// </summary>
		public string Name { get; set; } = string.Empty;
	}
}
