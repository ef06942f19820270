namespace Installer.Models.Requests
{
	/// <summary>
	///     Request to create a channel.
	/// </summary>
	public class CreateChannelRequest
	{
		/// <summary>
		///     Channel name.
		/// </summary>
		public string Name { get; set; } = string.Empty;
	}
}
