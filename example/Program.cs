// Publishes a file as a new release, then fetches it as an installer would:
// dotnet run --project example -- http://127.0.0.1:5000/api FILE
using System;
using Installer.Client.ApiClient;
using Installer.Models;
using Installer.Models.Requests;

// Runs a whole release against the update server at the first argument. It creates a product, a
// stable channel and version 1.0.0. It then uploads the file named by the second argument to the
// version's root directory and releases the version on the channel. Finally it checks for an
// update as a fresh install would, builds the version's zip archive and downloads it to
// example.zip, printing each step's result code.
Connection conn = new() { Url = args[0], ApiKey = Utilities.GetApiKey() };

var product = await ApiProduct.CreateProduct(new CreateProductRequest { Name = "Example" }, conn);
Console.WriteLine($"product: {product.Code} {product.Value?.Id}");
var channel = await ApiChannel.CreateChannel(new CreateChannelRequest { Name = "stable" }, conn);
Console.WriteLine($"channel: {channel.Code} {channel.Value?.Id}");
var version = await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = product.Value!.Id, Version = "1.0.0" }, conn);
Console.WriteLine($"version: {version.Code} {version.Value?.Id}");
Guid versionId = version.Value!.Id;

var upload = await ApiVersion.AddFile(versionId, "", args[1], conn);
Console.WriteLine($"upload: {upload.Code} {upload.Value}");
var release = await ApiVersion.Release(versionId, channel.Value!.Id, conn);
Console.WriteLine($"release: {release.Code} {release.Value?.Date}");

// With VersionId left as Guid.Empty, meaning nothing is installed, the version just released is
// the one offered.
var update = await ApiUpdate.CheckUpdate(new GetUpdateRequest { ProductId = product.Value.Id, ChannelId = channel.Value.Id }, conn);
Console.WriteLine($"update: {update.Code} {update.Value?.Version}");

var archive = await ApiVersion.CreateVersionArchive(versionId, conn);
Console.WriteLine($"archive: {archive.Code}");
bool downloaded = await ApiVersion.DownloadVersionAsync(versionId, "example.zip", conn,
	new Progress<ProgressData>(p => Console.WriteLine($"progress: {p.Current} of {p.Total} MB")));
Console.WriteLine($"download: {downloaded} example.zip");
