namespace Installer.Models.Responses
{
	/// <summary>
	///     An access code.
	/// </summary>
	public class AccessCodeResponse
	{
		/// <summary>
		///     Access code ID.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		///     Access code name.
		/// </summary>
		public string Name { get; set; } = string.Empty;
	}
}
