// Part of the update server's in-memory stand-in (see Server.cs).
using Installer.Models.Requests;
using Installer.Models.Responses;
using static UpdateServer.Server;

namespace UpdateServer
{
	/// <summary>
	///     The stand-in's routes for versions, releases, current versions, update checks and logs.
	/// </summary>
	internal static class VersionRoutes
	{
		/// <summary>
		///     Maps the routes.
		/// </summary>
		internal static void Map(RouteGroupBuilder api, Store store)
		{
			api.MapPost("version/create", (CreateVersionRequest req) =>
			{
				if (!store.Products.ContainsKey(req.ProductId)) return Results.NotFound();
				ProductVersionResponse version = new() { Id = Guid.NewGuid(), ProductId = req.ProductId, Version = req.Version };
				store.Files[version.Id] = new();
				return Results.Ok(store.Versions[version.Id] = version);
			});
			api.MapGet("version/get/{id:guid}", (Guid id) => Found(store.Version(id)));
			api.MapGet("version/get/{id:guid}/product", (Guid id) =>
				Found(store.Versions.TryGetValue(id, out ProductVersionResponse? version) ? store.Products.GetValueOrDefault(version.ProductId) : null));
			api.MapGet("version/get/all", (bool archived) =>
				store.Versions.Keys.Select(id => store.Version(id)!).Where(v => archived || !v.Archived).ToList());
			api.MapDelete("version/delete/{id:guid}", (Guid id) => Done(store.RemoveVersion(id)));
			api.MapGet("product/get/versions/{productId:guid}", (Guid productId) =>
				Found(store.Products.ContainsKey(productId) ? store.Versions.Values.Where(v => v.ProductId == productId).Select(v => v.Id).ToList() : null));

			api.MapPost("version/release/{versionId:guid}/{channelId:guid}", (Guid versionId, Guid channelId) =>
			{
				if (!store.Versions.ContainsKey(versionId) || !store.Channels.ContainsKey(channelId)) return Results.NotFound();
				ReleaseResponse release = new() { VersionId = versionId, ChannelId = channelId, Date = DateTime.UtcNow };
				store.Releases.Add(release);
				return Results.Ok(release);
			});
			api.MapGet("version/get/releases/{versionId:guid}", (Guid versionId) =>
				Found(store.Versions.ContainsKey(versionId) ? store.Releases.Where(r => r.VersionId == versionId).ToList() : null));
			api.MapGet("product/get/releases/{productId:guid}", (Guid productId) =>
				Found(store.Products.ContainsKey(productId) ? store.Releases.Where(r => store.Versions[r.VersionId].ProductId == productId).ToList() : null));
			api.MapGet("version/get/channels/{versionId:guid}", (Guid versionId) =>
				Found(store.Versions.ContainsKey(versionId)
					? store.Channels.Values.Where(c => store.Releases.Any(r => r.VersionId == versionId && r.ChannelId == c.Id)).ToList()
					: null));

			api.MapGet("product/get/current/{productId:guid}/{channelId:guid}", (Guid productId, Guid channelId) =>
			{
				if (!store.Products.ContainsKey(productId) || !store.Channels.ContainsKey(channelId)) return Results.NotFound();
				Guid? current = store.CurrentId(productId, channelId);
				return current == null ? Results.Ok() : Results.Ok(store.Version(current.Value));
			});
			api.MapGet("channel/get/versions/{channelId:guid}", (Guid channelId) =>
				Found(store.Channels.ContainsKey(channelId) ? CurrentVersions(store, new[] { channelId }) : null));
			api.MapGet("channel/get/versions/all", () => CurrentVersions(store, store.Channels.Keys));

			api.MapPost("update/get/update", (GetUpdateRequest req) =>
			{
				if (!store.Products.ContainsKey(req.ProductId) || !store.Channels.ContainsKey(req.ChannelId)) return Results.NotFound();
				Guid? current = store.CurrentId(req.ProductId, req.ChannelId);
				return current == null || current == req.VersionId
					? Results.Ok()
					: Results.Ok(new GetUpdateResponse { VersionId = current.Value, Version = store.Versions[current.Value].Version });
			});

			api.MapPost("version/log/install", (Guid versionId, Guid channelId, Guid machineId) =>
				store.Log($"install: version {versionId} on channel {channelId} by machine {machineId}"));
			api.MapPost("version/log/update", (Guid currVersionId, Guid newVersionId, Guid channelId, Guid machineId) =>
				store.Log($"update: version {currVersionId} to {newVersionId} on channel {channelId} by machine {machineId}"));
		}

		/// <summary>
		///     The current version of each product on the channels, each version once.
		/// </summary>
		private static List<ProductVersionResponse> CurrentVersions(Store store, IEnumerable<Guid> channels)
		{
			return channels.SelectMany(c => store.Products.Keys.Select(p => store.CurrentId(p, c)))
				.OfType<Guid>().Distinct().Select(id => store.Version(id)!).ToList();
		}
	}
}
