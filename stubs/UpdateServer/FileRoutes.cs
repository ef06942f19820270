// Part of the update server's in-memory stand-in (see Server.cs).
using System.IO.Compression;
using System.Security.Cryptography;
using Installer.Models.Responses;
using static UpdateServer.Server;

namespace UpdateServer
{
	/// <summary>
	///     The stand-in's routes for version files, compares, downloads and archives. Each content is
	///     kept once, by its SHA-256 hash.
	/// </summary>
	internal static class FileRoutes
	{
		/// <summary>
		///     Maps the routes.
		/// </summary>
		internal static void Map(RouteGroupBuilder api, Store store)
		{
			api.MapPost("version/file/upload/{versionId:guid}", async (Guid versionId, string? directory, HttpRequest request) =>
			{
				if (!store.Files.TryGetValue(versionId, out List<FileResponse>? files)) return Results.NotFound();
				IFormFile file = (await request.ReadFormAsync()).Files["file"]!;
				using MemoryStream content = new();
				await file.CopyToAsync(content);
				byte[] bytes = content.ToArray();
				string hash = Convert.ToHexStringLower(SHA256.HashData(bytes));
				store.Contents[hash] = bytes;
				Put(files, new FileResponse { Directory = directory ?? "", Name = file.FileName, Hash = hash });
				return Results.Ok(hash);
			});
			api.MapGet("version/file/get/{versionId:guid}", (Guid versionId, string? directory, string name) =>
				Found(Find(store.Files.GetValueOrDefault(versionId), directory, name)));
			api.MapGet("version/file/get/all/{versionId:guid}", (Guid versionId) => Found(store.Files.GetValueOrDefault(versionId)));
			api.MapPost("version/file/copy/{fromId:guid}/{toId:guid}", (Guid fromId, Guid toId, string name, string? directory, string hash) =>
			{
				FileResponse? file = Find(store.Files.GetValueOrDefault(fromId), directory, name);
				if (file?.Hash != hash || !store.Files.TryGetValue(toId, out List<FileResponse>? files)) return Results.NotFound();
				Put(files, file);
				return Results.Ok();
			});
			api.MapDelete("version/file/delete/{versionId:guid}", (Guid versionId, string file, string? directory) =>
				Done(store.Files.GetValueOrDefault(versionId)?.RemoveAll(f => f.Directory == (directory ?? "") && f.Name == file) > 0));
			api.MapDelete("version/file/delete/all/{versionId:guid}", (Guid versionId) =>
			{
				store.Files.GetValueOrDefault(versionId)?.Clear();
				return Done(store.Files.ContainsKey(versionId));
			});
			api.MapDelete("version/file/purge/{versionId:guid}", (Guid versionId) =>
			{
				HashSet<string> used = store.Files.Values.SelectMany(files => files).Select(f => f.Hash).ToHashSet();
				foreach (string hash in store.Contents.Keys.Where(h => !used.Contains(h)).ToList())
					store.Contents.Remove(hash);
				return Done(store.Files.ContainsKey(versionId));
			});
			api.MapGet("version/compare/{oldVersionId:guid}/{newVersionId:guid}", (Guid oldVersionId, Guid newVersionId) =>
				store.Files.TryGetValue(oldVersionId, out List<FileResponse>? old) && store.Files.TryGetValue(newVersionId, out List<FileResponse>? now)
					? Results.Ok(Compare(old, now).ToList())
					: Results.NotFound());

			api.MapGet("version/file/download/{versionId:guid}", (Guid versionId, string name, string? dir) =>
			{
				FileResponse? file = Find(store.Files.GetValueOrDefault(versionId), dir, name);
				return file == null ? Results.NotFound() : Results.Bytes(store.Contents[file.Hash]);
			});
			api.MapPost("version/file/create/archive/{versionId:guid}", (Guid versionId) =>
			{
				if (!store.Files.TryGetValue(versionId, out List<FileResponse>? files)) return Results.NotFound();
				using MemoryStream zip = new();
				using (ZipArchive archive = new(zip, ZipArchiveMode.Create))
					foreach (FileResponse file in files)
					{
						using Stream entry = archive.CreateEntry(file.Directory == "" ? file.Name : $"{file.Directory}/{file.Name}").Open();
						entry.Write(store.Contents[file.Hash]);
					}
				store.Archives[versionId] = zip.ToArray();
				return Results.Ok();
			});
			api.MapGet("version/file/download/archive/{versionId:guid}", (Guid versionId) =>
				store.Archives.TryGetValue(versionId, out byte[]? zip) ? Results.Bytes(zip, "application/zip") : Results.NotFound());
		}

		/// <summary>
		///     A file of a version's files by its directory and name, or null.
		/// </summary>
		private static FileResponse? Find(List<FileResponse>? files, string? directory, string name)
		{
			return files?.Find(f => f.Directory == (directory ?? "") && f.Name == name);
		}

		/// <summary>
		///     Adds a copy of a file to a version's files, in place of one at the same path.
		/// </summary>
		private static void Put(List<FileResponse> files, FileResponse file)
		{
			files.RemoveAll(f => f.Directory == file.Directory && f.Name == file.Name);
			files.Add(Copy(file, FileStatus.Unchanged));
		}

		/// <summary>
		///     A copy of a file with a status.
		/// </summary>
		private static FileResponse Copy(FileResponse file, FileStatus status)
		{
			return new FileResponse { Directory = file.Directory, Name = file.Name, Hash = file.Hash, Status = status };
		}

		/// <summary>
		///     The files that are new in, changed in or deleted from the newer version.
		/// </summary>
		private static IEnumerable<FileResponse> Compare(List<FileResponse> old, List<FileResponse> now)
		{
			foreach (FileResponse file in now)
			{
				FileResponse? before = Find(old, file.Directory, file.Name);
				if (before?.Hash != file.Hash)
					yield return Copy(file, before == null ? FileStatus.New : FileStatus.Changed);
			}

			foreach (FileResponse file in old.Where(f => Find(now, f.Directory, f.Name) == null))
				yield return Copy(file, FileStatus.Deleted);
		}
	}
}
