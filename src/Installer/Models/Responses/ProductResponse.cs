namespace Installer.Models.Responses
{
	/// <summary>
	///     A product.
	/// </summary>
	public class ProductResponse
	{
		/// <summary>
		///     Product ID.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		///     Product name.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		///     IDs of the products it needs.
		/// </summary>
		public List<Guid> Needs { get; set; } = new();
	}
}
