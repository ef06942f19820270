using System;
using System.Linq;
using System.Threading.Tasks;
using Installer.Client.ApiClient;
using Installer.Models.Requests;
using Installer.Models.Responses;
using Microsoft.Extensions.DependencyInjection;
using UpdateServer;
using Xunit;

namespace Installer.Tests
{
	/// <summary>
	///     One test a job of ../shared/JOBS.md, through the library against the server's stand-in.
	/// </summary>
	public class JobTests : IClassFixture<ServerFixture>
	{
		private readonly Connection _conn;
		private readonly Store _store;

		public JobTests(ServerFixture server)
		{
			_conn = server.Conn;
			_store = server.App.Services.GetRequiredService<Store>();
		}

		private async Task<Guid> Product(string name)
		{
			return (await ApiProduct.CreateProduct(new CreateProductRequest { Name = name }, _conn)).Value!.Id;
		}

		private async Task<Guid> Version(Guid product, string name)
		{
			return (await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = product, Version = name }, _conn)).Value!.Id;
		}

		private async Task<Guid> Channel(string name)
		{
			return (await ApiChannel.CreateChannel(new CreateChannelRequest { Name = name }, _conn)).Value!.Id;
		}

		[Fact]
		public async Task Job01_AccessCodes()
		{
			var first = await ApiAccess.CreateAccessCode(new AccessCodeResponse { Name = "first" }, _conn);
			var second = await ApiAccess.CreateAccessCode(new AccessCodeResponse { Name = "second" }, _conn);
			Guid id = first.Value!.Id;
			Assert.NotEqual(Guid.Empty, id);

			Assert.Equal("first", (await ApiAccess.GetAccessCode(id, _conn)).Value!.Name);
			Assert.True(await ApiAccess.Exists(id, _conn));
			var all = (await ApiAccess.GetAllAccessCodes(_conn)).Value!.Select(c => c.Id).ToList();
			Assert.Contains(id, all);
			Assert.Contains(second.Value!.Id, all);

			Assert.True((await ApiAccess.DeleteAccessCode(id, _conn)).Value);
			Assert.False(await ApiAccess.Exists(id, _conn));
			Assert.Equal(ResultType.NotFound, (await ApiAccess.DeleteAccessCode(id, _conn)).Code);
		}

		[Fact]
		public async Task Job02_Channels()
		{
			var created = await ApiChannel.CreateChannel(new CreateChannelRequest { Name = "stable" }, _conn);
			Guid id = created.Value!.Id;

			Assert.Equal("stable", (await ApiChannel.GetChannel(id, _conn)).Value!.Name);
			Assert.True(await ApiChannel.Exists(id, _conn));
			Assert.Contains((await ApiChannel.GetAllChannels(_conn)).Value!, c => c.Id == id);

			Assert.True((await ApiChannel.DeleteChannel(id, _conn)).Value);
			Assert.False(await ApiChannel.Exists(id, _conn));
			Assert.Equal(ResultType.NotFound, (await ApiChannel.DeleteChannel(id, _conn)).Code);
		}

		[Fact]
		public async Task Job03_Products()
		{
			Guid id = await Product("editor");

			Assert.Equal("editor", (await ApiProduct.GetProduct(id, _conn)).Value!.Name);
			Assert.True(await ApiProduct.Exists(id, _conn));
			Assert.Contains((await ApiProduct.GetAllProducts(_conn)).Value!, p => p.Id == id);

			Assert.True((await ApiProduct.DeleteProduct(id, _conn)).Value);
			Assert.False(await ApiProduct.Exists(id, _conn));
			Assert.Equal(ResultType.NotFound, (await ApiProduct.DeleteProduct(id, _conn)).Code);
		}

		[Fact]
		public async Task Job04_ProductRelations()
		{
			Guid app = await Product("app");
			Guid runtime = await Product("runtime");

			Assert.True((await ApiProduct.RelateProduct(app, runtime, _conn)).Value);
			Assert.Equal(new[] { runtime }, (await ApiProduct.GetProduct(app, _conn)).Value!.Needs);
			Assert.True((await ApiProduct.UnrelateProduct(app, runtime, _conn)).Value);
			Assert.Empty((await ApiProduct.GetProduct(app, _conn)).Value!.Needs);
			Assert.Equal(ResultType.NotFound, (await ApiProduct.UnrelateProduct(app, runtime, _conn)).Code);
			Assert.Equal(ResultType.NotFound, (await ApiProduct.RelateProduct(app, Guid.NewGuid(), _conn)).Code);
		}

		[Fact]
		public async Task Job05_Versions()
		{
			Guid product = await Product("tool");
			Guid first = await Version(product, "1.0.0");
			Guid second = await Version(product, "1.1.0");

			Assert.Equal("1.0.0", (await ApiVersion.GetVersion(first, _conn)).Value!.Version);
			Assert.True(await ApiVersion.Exists(first, _conn));
			Assert.Equal(product, (await ApiVersion.GetVersionProduct(first, _conn)).Value!.Id);
			Assert.Contains((await ApiVersion.GetAllVersions(_conn)).Value!, v => v.Id == second);
			Assert.Equal(new[] { first, second }, (await ApiProduct.GetVersions(product, _conn)).Value!);

			Assert.True((await ApiVersion.DeleteVersion(first, _conn)).Value);
			Assert.False(await ApiVersion.Exists(first, _conn));
			Assert.Equal(new[] { second }, (await ApiProduct.GetVersions(product, _conn)).Value!);
			var orphan = await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = Guid.NewGuid(), Version = "1.0.0" }, _conn);
			Assert.Equal(ResultType.NotFound, orphan.Code);
		}

		[Fact]
		public async Task Job06_Releases()
		{
			Guid product = await Product("player");
			Guid channel = await Channel("release");
			Guid first = await Version(product, "1.0.0");
			Guid second = await Version(product, "2.0.0");
			Assert.Equal(ResultType.Empty, (await ApiProduct.GetCurrent(product, channel, _conn)).Code);

			Assert.Equal(first, (await ApiVersion.Release(first, channel, _conn)).Value!.VersionId);
			await ApiVersion.Release(second, channel, _conn);

			Assert.Equal(second, (await ApiProduct.GetCurrent(product, channel, _conn)).Value!.Id);
			Assert.Equal(new[] { second }, (await ApiChannel.GetCurrentVersions(channel, _conn)).Value!.Select(v => v.Id));
			Assert.Contains((await ApiChannel.GetAllCurrentVersions(_conn)).Value!, v => v.Id == second);
			Assert.DoesNotContain((await ApiChannel.GetAllCurrentVersions(_conn)).Value!, v => v.Id == first);
			Assert.Equal(channel, (await ApiVersion.GetReleases(first, _conn)).Value!.Single().ChannelId);
			Assert.Equal(new[] { first, second }, (await ApiProduct.GetReleases(product, _conn)).Value!.Select(r => r.VersionId));
			Assert.Equal(channel, (await ApiVersion.GetChannels(second, _conn)).Value!.Single().Id);

			Assert.DoesNotContain((await ApiVersion.GetAllVersions(_conn, archived: false)).Value!, v => v.Id == first);
			Assert.Contains((await ApiVersion.GetAllVersions(_conn, archived: false)).Value!, v => v.Id == second);
			Assert.True((await ApiVersion.GetAllVersions(_conn, archived: true)).Value!.Single(v => v.Id == first).Archived);
		}

		[Fact]
		public async Task Job07_UpdateCheck()
		{
			Guid product = await Product("viewer");
			Guid channel = await Channel("stable");
			Guid first = await Version(product, "1.0.0");
			Guid second = await Version(product, "2.0.0");
			await ApiVersion.Release(first, channel, _conn);
			await ApiVersion.Release(second, channel, _conn);

			var update = await ApiUpdate.CheckUpdate(new GetUpdateRequest { ProductId = product, ChannelId = channel, VersionId = first }, _conn);
			Assert.Equal(second, update.Value!.VersionId);
			Assert.Equal("2.0.0", update.Value.Version);
			var none = await ApiUpdate.CheckUpdate(new GetUpdateRequest { ProductId = product, ChannelId = channel, VersionId = second }, _conn);
			Assert.Equal(ResultType.Empty, none.Code);
		}

		[Fact]
		public async Task Job08_Logs()
		{
			Guid version = Guid.NewGuid(), next = Guid.NewGuid(), channel = Guid.NewGuid(), machine = Guid.NewGuid();

			await ApiVersion.LogInstallation(version, channel, machine, _conn);
			await ApiVersion.LogUpdate(version, next, channel, machine, _conn);

			Assert.Contains(_store.Logs, l => l.Contains($"version {version} on channel {channel} by machine {machine}"));
			Assert.Contains(_store.Logs, l => l.Contains($"version {version} to {next} on channel {channel} by machine {machine}"));
		}

		[Fact]
		public async Task Job13_ApiKey()
		{
			Assert.Equal(ServerFixture.Key, Utilities.GetApiKey());

			Connection wrong = new() { Url = _conn.Url, ApiKey = "wrong" };
			Assert.Equal(ResultType.Unauthenticated, (await ApiProduct.GetAllProducts(wrong)).Code);
			Assert.False(await ApiProduct.Exists(await Product("keyed"), wrong));
		}
	}
}
