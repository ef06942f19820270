// Part of the update server's in-memory stand-in (see Server.cs).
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

		/// <summary>
		///     Versions by ID; Archived is set by Version.
		/// </summary>
		public Dictionary<Guid, ProductVersionResponse> Versions { get; } = new();

		/// <summary>
		///     Releases in the order they were made.
		/// </summary>
		public List<ReleaseResponse> Releases { get; } = new();

		/// <summary>
		///     Each version's files, by version ID.
		/// </summary>
		public Dictionary<Guid, List<FileResponse>> Files { get; } = new();

		/// <summary>
		///     File contents by their hash, each kept once.
		/// </summary>
		public Dictionary<string, byte[]> Contents { get; } = new();

		/// <summary>
		///     Built zip archives by version ID.
		/// </summary>
		public Dictionary<Guid, byte[]> Archives { get; } = new();

		/// <summary>
		///     Install and update log entries.
		/// </summary>
		public List<string> Logs { get; } = new();

		/// <summary>
		///     The ID of a product's version released last on a channel, or null.
		/// </summary>
		public Guid? CurrentId(Guid productId, Guid channelId)
		{
			return Releases.LastOrDefault(r => r.ChannelId == channelId && Versions[r.VersionId].ProductId == productId)?.VersionId;
		}

		/// <summary>
		///     A version with Archived set: it was released, and on every channel it was released on
		///     a newer release has replaced it. Null when the version is unknown.
		/// </summary>
		public ProductVersionResponse? Version(Guid id)
		{
			if (!Versions.TryGetValue(id, out ProductVersionResponse? version)) return null;
			List<Guid> channels = Releases.Where(r => r.VersionId == id).Select(r => r.ChannelId).ToList();
			version.Archived = channels.Count > 0 && channels.All(c => CurrentId(version.ProductId, c) != id);
			return version;
		}

		/// <summary>
		///     Removes a version with its releases.
		/// </summary>
		public bool RemoveVersion(Guid id)
		{
			Releases.RemoveAll(r => r.VersionId == id);
			Files.Remove(id);
			Archives.Remove(id);
			return Versions.Remove(id);
		}

		/// <summary>
		///     Removes a product with its versions.
		/// </summary>
		public bool RemoveProduct(Guid id)
		{
			foreach (Guid version in Versions.Values.Where(v => v.ProductId == id).Select(v => v.Id).ToList())
				RemoveVersion(version);
			return Products.Remove(id);
		}

		/// <summary>
		///     Keeps a log entry and writes it to the console.
		/// </summary>
		public IResult Log(string line)
		{
			Logs.Add(line);
			Console.WriteLine(line);
			return Results.Ok();
		}
	}
}
