using Installer.Models.Responses;

namespace UpdateServer
{
	/// <summary>
	///     The update server's stand-in data, kept in memory.
	/// </summary>
	public class Store
	{
		/// <summary>
		///     Access codes by ID.
		/// </summary>
		public Dictionary<Guid, AccessCodeResponse> AccessCodes { get; } = new();

		/// <summary>
		///     Channels by ID.
		/// </summary>
		public Dictionary<Guid, ChannelResponse> Channels { get; } = new();

		/// <summary>
		///     Products by ID.
		/// </summary>
		public Dictionary<Guid, ProductResponse> Products { get; } = new();
	}
}
