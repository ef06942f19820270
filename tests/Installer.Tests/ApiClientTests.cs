/*
 * Exercises each group of client calls against the in-memory update server that the shared
 * ServerFixture starts once for the class: access codes, channels, products, versions, releases,
 * update checks, logs, files, archives, downloads, the API key and raw requests. All tests share
 * one Store, so each creates its own records with fresh IDs. Asserts on server-wide lists use
 * Contains, and exact comparisons are kept to lists scoped to one new product, channel or version.
 * Results are read through the client's ResultType codes, or straight from the Store where no
 * route returns the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Installer.Client.ApiClient;
using Installer.Models;
using Installer.Models.Requests;
using Installer.Models.Responses;
using Microsoft.Extensions.DependencyInjection;
using RestSharp;
using UpdateServer;
using Xunit;

namespace Installer.Tests
{
	/// <summary>
	///     Tests of the library's calls against the server's stand-in.
	/// </summary>
	public class ApiClientTests : IClassFixture<ServerFixture>
	{
		/// <summary>
		/// Fixture connection carrying the server URL and the key it accepts.
		/// </summary>
		private readonly Connection _conn;
		private readonly Store _store;

		public ApiClientTests(ServerFixture server)
		{
			_conn = server.Conn;
			// This is the same Store instance that the routes write to, because the server
			// registers it as a singleton and its routes capture that instance.
			_store = server.App.Services.GetRequiredService<Store>();
		}

		/// <summary>
		/// Returns only the new ID; a failed create shows up as an exception on Value!.Id rather
		/// than as a failed assertion.
		/// </summary>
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

		/// <summary>
		/// A new product with versions 1.0.0 and 2.0.0 and a new channel named stable, with nothing
		/// released; tuple parts run left to right, so the first version is created before the
		/// second.
		/// </summary>
		private async Task<(Guid Product, Guid Channel, Guid First, Guid Second)> TwoVersions(string product)
		{
			Guid id = await Product(product);
			return (id, await Channel("stable"), await Version(id, "1.0.0"), await Version(id, "2.0.0"));
		}

		/// <summary>
		/// Each file gets its own temp subdirectory, so two uploads with the same file name never
		/// overwrite each other on disk; the tests expect the server to store the file under this
		/// name.
		/// </summary>
		private static string LocalFile(string name, string text)
		{
			string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Upload results are not checked here, so a failed upload only shows up in the later
		/// asserts.
		/// </summary>
		private async Task<Guid> VersionWithFiles(Guid product, params (string Directory, string Name, string Text)[] files)
		{
			Guid version = await Version(product, "1.0.0");
			foreach (var file in files)
				await ApiVersion.AddFile(version, file.Directory, LocalFile(file.Name, file.Text), _conn);
			return version;
		}

		/// <summary>
		/// Report adds each value at once on the calling thread, unlike Progress&lt;T&gt;, which
		/// posts to a synchronization context, so every report is present when the download call
		/// returns.
		/// </summary>
		private class Reports : List<ProgressData>, IProgress<ProgressData>
		{
			public void Report(ProgressData value)
			{
				Add(value);
			}
		}

		[Fact]
		public async Task AccessCodes()
		{
			var first = await ApiAccess.CreateAccessCode(new AccessCodeResponse { Name = "first" }, _conn);
			var second = await ApiAccess.CreateAccessCode(new AccessCodeResponse { Name = "second" }, _conn);
			Guid id = first.Value!.Id;
			// A new AccessCodeResponse has Guid.Empty as its Id, which makes the server assign a
			// fresh one.
			Assert.NotEqual(Guid.Empty, id);

			Assert.Equal("first", (await ApiAccess.GetAccessCode(id, _conn)).Value!.Name);
			Assert.True(await ApiAccess.Exists(id, _conn));
			var all = (await ApiAccess.GetAllAccessCodes(_conn)).Value!.Select(c => c.Id).ToList();
			Assert.Contains(id, all);
			Assert.Contains(second.Value!.Id, all);

			// The server answers a successful delete with 200 and no body, which the test expects
			// as Value true.
			Assert.True((await ApiAccess.DeleteAccessCode(id, _conn)).Value);
			Assert.False(await ApiAccess.Exists(id, _conn));
			// Deleting the same ID again gets 404, read as ResultType.NotFound.
			Assert.Equal(ResultType.NotFound, (await ApiAccess.DeleteAccessCode(id, _conn)).Code);
		}

		[Fact]
		public async Task Channels()
		{
			Guid id = await Channel("stable");

			Assert.Equal("stable", (await ApiChannel.GetChannel(id, _conn)).Value!.Name);
			Assert.True(await ApiChannel.Exists(id, _conn));
			Assert.Contains((await ApiChannel.GetAllChannels(_conn)).Value!, c => c.Id == id);

			Assert.True((await ApiChannel.DeleteChannel(id, _conn)).Value);
			Assert.False(await ApiChannel.Exists(id, _conn));
			Assert.Equal(ResultType.NotFound, (await ApiChannel.DeleteChannel(id, _conn)).Code);
		}

		[Fact]
		public async Task Products()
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
		public async Task ProductRelations()
		{
			Guid app = await Product("app");
			Guid runtime = await Product("runtime");

			Assert.True((await ApiProduct.RelateProduct(app, runtime, _conn)).Value);
			// Needs holds each needed ID once; relating the same pair twice would not add it
			// again.
			Assert.Equal(new[] { runtime }, (await ApiProduct.GetProduct(app, _conn)).Value!.Needs);
			Assert.True((await ApiProduct.UnrelateProduct(app, runtime, _conn)).Value);
			Assert.Empty((await ApiProduct.GetProduct(app, _conn)).Value!.Needs);
			// Unrelating an ID no longer in Needs gives NotFound, and so does relating to a
			// product the server doesn't know.
			Assert.Equal(ResultType.NotFound, (await ApiProduct.UnrelateProduct(app, runtime, _conn)).Code);
			Assert.Equal(ResultType.NotFound, (await ApiProduct.RelateProduct(app, Guid.NewGuid(), _conn)).Code);
		}

		[Fact]
		public async Task Versions()
		{
			Guid product = await Product("tool");
			Guid first = await Version(product, "1.0.0");
			Guid second = await Version(product, "1.1.0");

			Assert.Equal("1.0.0", (await ApiVersion.GetVersion(first, _conn)).Value!.Version);
			Assert.True(await ApiVersion.Exists(first, _conn));
			Assert.Equal(product, (await ApiVersion.GetVersionProduct(first, _conn)).Value!.Id);
			Assert.Contains((await ApiVersion.GetAllVersions(_conn)).Value!, v => v.Id == second);
			// The test expects the product's versions in creation order, and only that product's
			// versions.
			Assert.Equal(new[] { first, second }, (await ApiProduct.GetVersions(product, _conn)).Value!);

			Assert.True((await ApiVersion.DeleteVersion(first, _conn)).Value);
			Assert.False(await ApiVersion.Exists(first, _conn));
			Assert.Equal(new[] { second }, (await ApiProduct.GetVersions(product, _conn)).Value!);
			// A version for an unknown product is refused with NotFound, and nothing is stored.
			var orphan = await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = Guid.NewGuid(), Version = "1.0.0" }, _conn);
			Assert.Equal(ResultType.NotFound, orphan.Code);
		}

		[Fact]
		public async Task Releases()
		{
			var (product, channel, first, second) = await TwoVersions("player");
			// With no release on the channel the server answers 200 with no body, which the client
			// gives as ResultType.Empty.
			Assert.Equal(ResultType.Empty, (await ApiProduct.GetCurrent(product, channel, _conn)).Code);

			Assert.Equal(first, (await ApiVersion.Release(first, channel, _conn)).Value!.VersionId);
			await ApiVersion.Release(second, channel, _conn);

			// The current version is the one released last on the channel, so second replaces
			// first.
			Assert.Equal(second, (await ApiProduct.GetCurrent(product, channel, _conn)).Value!.Id);
			Assert.Equal(new[] { second }, (await ApiChannel.GetCurrentVersions(channel, _conn)).Value!.Select(v => v.Id));
			Assert.Contains((await ApiChannel.GetAllCurrentVersions(_conn)).Value!, v => v.Id == second);
			Assert.DoesNotContain((await ApiChannel.GetAllCurrentVersions(_conn)).Value!, v => v.Id == first);
			Assert.Equal(channel, (await ApiVersion.GetReleases(first, _conn)).Value!.Single().ChannelId);
			Assert.Equal(new[] { first, second }, (await ApiProduct.GetReleases(product, _conn)).Value!.Select(r => r.VersionId));
			Assert.Equal(channel, (await ApiVersion.GetChannels(second, _conn)).Value!.Single().Id);

			// first was released only on this channel and second has replaced it there, so it
			// counts as archived: archived false leaves it out, and archived true returns it with
			// Archived set.
			Assert.DoesNotContain((await ApiVersion.GetAllVersions(_conn, archived: false)).Value!, v => v.Id == first);
			Assert.Contains((await ApiVersion.GetAllVersions(_conn, archived: false)).Value!, v => v.Id == second);
			Assert.True((await ApiVersion.GetAllVersions(_conn, archived: true)).Value!.Single(v => v.Id == first).Archived);
		}

		[Fact]
		public async Task UpdateCheck()
		{
			var (product, channel, first, second) = await TwoVersions("viewer");
			await ApiVersion.Release(first, channel, _conn);
			await ApiVersion.Release(second, channel, _conn);

			// The installed first is not the current release, so the server offers second together
			// with its version name.
			var update = await ApiUpdate.CheckUpdate(new GetUpdateRequest { ProductId = product, ChannelId = channel, VersionId = first }, _conn);
			Assert.Equal(second, update.Value!.VersionId);
			Assert.Equal("2.0.0", update.Value.Version);
			// When the installed version is already current, the server answers 200 with no body.
			var none = await ApiUpdate.CheckUpdate(new GetUpdateRequest { ProductId = product, ChannelId = channel, VersionId = second }, _conn);
			Assert.Equal(ResultType.Empty, none.Code);
		}

		[Fact]
		public async Task Logs()
		{
			// Random IDs are enough because the log routes record what they are given without
			// looking anything up.
			Guid version = Guid.NewGuid(), next = Guid.NewGuid(), channel = Guid.NewGuid(), machine = Guid.NewGuid();

			await ApiVersion.LogInstallation(version, channel, machine, _conn);
			await ApiVersion.LogUpdate(version, next, channel, machine, _conn);

			// Entries are read from the Store because no route returns them; matching a substring
			// skips the install and update prefixes.
			Assert.Contains(_store.Logs, l => l.Contains($"version {version} on channel {channel} by machine {machine}"));
			Assert.Contains(_store.Logs, l => l.Contains($"version {version} to {next} on channel {channel} by machine {machine}"));
		}

		[Fact]
		public async Task VersionFiles()
		{
			Guid product = await Product("suite");
			Guid first = await Version(product, "1.0.0");
			Guid second = await Version(product, "1.1.0");

			string hash = (await ApiVersion.AddFile(first, "", LocalFile("readme.txt", "hello"), _conn)).Value!;
			// This is the lowercase hex SHA-256 of the five bytes of hello, which
			// File.WriteAllText writes as UTF-8 without a byte order mark.
			Assert.Equal("2cf24dba5fb0a30e26e83b2ac5b9e29e1b161e5c1fa7425e73043362938b9824", hash);
			string libHash = (await ApiVersion.AddFile(first, "lib", LocalFile("core.dll", "core"), _conn)).Value!;
			Assert.Equal(libHash, (await ApiVersion.GetFile(first, "lib", "core.dll", _conn)).Value!.Hash);
			// Files are expected in upload order, and a file is found only by its directory and
			// name together.
			Assert.Equal(new[] { "readme.txt", "core.dll" }, (await ApiVersion.GetAllFiles(first, _conn)).Value!.Select(f => f.Name));

			// A copy must give the source file's hash: readme.txt matches, while core.dll given
			// readme's hash is NotFound.
			Assert.True((await ApiVersion.CopyFile(first, second, "", "readme.txt", hash, _conn)).Value);
			Assert.Equal(hash, (await ApiVersion.GetFile(second, "", "readme.txt", _conn)).Value!.Hash);
			Assert.Equal(ResultType.NotFound, (await ApiVersion.CopyFile(first, second, "lib", "core.dll", hash, _conn)).Code);

			Assert.True((await ApiVersion.DeleteFile(first, "lib", "core.dll", _conn)).Value);
			Assert.Equal(ResultType.NotFound, (await ApiVersion.GetFile(first, "lib", "core.dll", _conn)).Code);
			// Purge drops every stored content that no version's file list refers to, across all
			// versions; the version ID only decides between true and NotFound. core.dll's content
			// lost its last reference when its entry was deleted.
			Assert.True((await ApiVersion.PurgeFiles(first, _conn)).Value);
			Assert.DoesNotContain(libHash, _store.Contents.Keys);
			// DeleteFiles empties first's file list but keeps the version, so it still answers
			// true.
			Assert.True((await ApiVersion.DeleteFiles(first, _conn)).Value);
			Assert.Empty((await ApiVersion.GetAllFiles(first, _conn)).Value!);
			Assert.True((await ApiVersion.PurgeFilesAsync(first, _conn)).Value);
			// hello's content survives because second still lists readme.txt with the same hash.
			Assert.Contains(hash, _store.Contents.Keys);
		}

		[Fact]
		public async Task Compare()
		{
			Guid product = await Product("compared");
			Guid old = await VersionWithFiles(product, ("", "same.txt", "same"), ("", "changed.txt", "old"), ("", "deleted.txt", "gone"));
			Guid now = await VersionWithFiles(product, ("", "same.txt", "same"), ("", "changed.txt", "new"), ("bin", "new.txt", "new"));

			var files = (await ApiVersion.Compare(old, now, _conn)).Value!;

			// same.txt has equal hashes in both versions and is left out, leaving changed.txt,
			// bin/new.txt and deleted.txt.
			Assert.Equal(3, files.Count);
			Assert.Equal(FileStatus.Changed, files.Single(f => f.Name == "changed.txt").Status);
			Assert.Equal(FileStatus.New, files.Single(f => f.Name == "new.txt").Status);
			Assert.Equal(FileStatus.Deleted, files.Single(f => f.Name == "deleted.txt").Status);
		}

		[Fact]
		public async Task DownloadFile()
		{
			Guid version = await VersionWithFiles(await Product("downloaded"), ("bin", "app.txt", "new"));
			FileResponse file = (await ApiVersion.GetFile(version, "bin", "app.txt", _conn)).Value!;
			// The target starts longer than the download, so reading back exactly new shows it was
			// replaced and not overwritten with a stale tail left behind.
			string path = LocalFile("app.txt", "an older, longer file");

			await ApiVersion.DownloadFileAsync(version, file, path, _conn);
			Assert.Equal("new", File.ReadAllText(path));

			string other = LocalFile("copy.txt", "an older, longer file");
			// The raw request uses the query names that the server's download route reads, name
			// and dir.
			RestRequest req = new RestRequest($"version/file/download/{version}").AddParameter("name", "app.txt").AddParameter("dir", "bin");
			Utilities.DownloadFile(other, req, _conn);
			Assert.Equal("new", File.ReadAllText(other));

			// A failed download leaves the file as it was.
			await ApiVersion.DownloadFileAsync(version, new FileResponse { Directory = "bin", Name = "none.txt" }, path, _conn);
			Assert.Equal("new", File.ReadAllText(path));
			// Without dir the lookup is in the root directory, where there is no none.txt either,
			// so the server answers 404; the blocking helper is expected to throw, and other keeps
			// its content.
			RestRequest missing = new RestRequest($"version/file/download/{version}").AddParameter("name", "none.txt");
			Assert.Throws<HttpRequestException>(() => Utilities.DownloadFile(other, missing, _conn));
			Assert.Equal("new", File.ReadAllText(other));
		}

		[Fact]
		public async Task VersionArchive()
		{
			Guid version = await VersionWithFiles(await Product("archived"), ("", "a.txt", "a"), ("docs", "b.txt", "b"));
			string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "version.zip");
			Reports progress = new();

			// No archive has been built yet, so the server answers 404; the download returns false
			// and leaves no file at the path.
			Assert.False(await ApiVersion.DownloadVersionAsync(version, path, _conn, progress));
			Assert.False(File.Exists(path));

			Assert.True((await ApiVersion.CreateVersionArchive(version, _conn)).Value);
			// A larger file already at the path checks that the download replaces it: the bytes
			// must equal the stored archive exactly.
			File.WriteAllText(path, new string('x', 100000));
			Assert.True(await ApiVersion.DownloadVersionAsync(version, path, _conn, progress));
			Assert.Equal(_store.Archives[version], File.ReadAllBytes(path));
			Assert.NotEmpty(progress);
			using ZipArchive zip = ZipFile.OpenRead(path);
			// Entries are named directory/name, or just the name for the root directory, in upload
			// order.
			Assert.Equal(new[] { "a.txt", "docs/b.txt" }, zip.Entries.Select(e => e.FullName));
		}

		[Fact]
		public async Task ApiKey()
		{
			// GetApiKey must give the key the fixture started the server with; the server answers
			// any other key with 401, read as Unauthenticated.
			Assert.Equal(ServerFixture.Key, Utilities.GetApiKey());

			Connection wrong = new() { Url = _conn.Url, ApiKey = "wrong" };
			Assert.Equal(ResultType.Unauthenticated, (await ApiProduct.GetAllProducts(wrong)).Code);
			// With the wrong key Exists is false even for a product that exists, so through Exists
			// a 401 looks the same as a missing ID.
			Assert.False(await ApiProduct.Exists(await Product("keyed"), wrong));
		}

		[Fact]
		public async Task Execute()
		{
			Guid product = await Product("blocking");

			// Execute returns the RestResponse rather than a task, and the request path is given
			// relative to the connection's URL.
			RestResponse response = Utilities.Execute(new RestRequest($"product/get/{product}"), _conn);

			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			Assert.Contains("blocking", response.Content);
		}
	}
}
