namespace Installer.Models.Requests
{
	/// <summary>
	///     Request to create a version of a product.
	/// </summary>
	public class CreateVersionRequest
	{
		/// <summary>
		///     Product ID.
		/// </summary>
		public Guid ProductId { get; set; }

		/// <summary>
		///     Version name, such as 1.2.0.
		/// </summary>
		public string Version { get; set; } = string.Empty;
	}
}
