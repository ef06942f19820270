namespace Installer.Models.Responses
{
	/// <summary>
	///     A file of a version.
	/// </summary>
	public class FileResponse
	{
		/// <summary>
		///     File directory.
		/// </summary>
		public string Directory { get; set; } = string.Empty;

		/// <summary>
		///     File name.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		///     SHA-256 hash of the content.
		/// </summary>
		public string Hash { get; set; } = string.Empty;

		/// <summary>
		///     Status against another version.
		/// </summary>
		public FileStatus Status { get; set; }
	}

	/// <summary>
	///     Status of a file against another version.
	/// </summary>
	public enum FileStatus
	{
		Unchanged, New, Changed, Deleted
	}
}
