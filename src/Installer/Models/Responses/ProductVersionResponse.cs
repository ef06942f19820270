namespace Installer.Models.Responses
{
	/// <summary>
	///     Pairs a version with its product.
	/// </summary>
	public class ProductVersionResponse
	{
		/// <summary>
		///     Version ID.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		///     Product ID.
		/// </summary>
		public Guid ProductId { get; set; }

		/// <summary>
		///     Version name, such as 1.2.0.
		/// </summary>
		public string Version { get; set; } = string.Empty;

		/// <summary>
		///     Whether a newer release has replaced it on every channel it was released on.
		/// </summary>
		public bool Archived { get; set; }
	}
}
