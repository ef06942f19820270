using System;
using System.Linq;
using System.Threading.Tasks;
using Installer.Client.ApiClient;
using Installer.Models.Requests;
using Installer.Models.Responses;
using Xunit;

namespace Installer.Tests
{
	/// <summary>
	///     One test a job of ../shared/JOBS.md, through the library against the server's stand-in.
	/// </summary>
	public class JobTests : IClassFixture<ServerFixture>
	{
		private readonly Connection _conn;

		public JobTests(ServerFixture server)
		{
			_conn = server.Conn;
		}

		private async Task<Guid> Product(string name)
		{
			return (await ApiProduct.CreateProduct(new CreateProductRequest { Name = name }, _conn)).Value!.Id;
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
		public async Task Job13_ApiKey()
		{
			Assert.Equal(ServerFixture.Key, Utilities.GetApiKey());

			Connection wrong = new() { Url = _conn.Url, ApiKey = "wrong" };
			Assert.Equal(ResultType.Unauthenticated, (await ApiProduct.GetAllProducts(wrong)).Code);
			Assert.False(await ApiProduct.Exists(await Product("keyed"), wrong));
		}
	}
}
