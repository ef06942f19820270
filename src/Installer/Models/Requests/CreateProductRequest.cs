namespace Installer.Models.Requests
{
	/// <summary>
	///     Request to create a product.
	/// </summary>
	public class CreateProductRequest
	{
		/// <summary>
		///     Product name.
		/// </summary>
		public string Name { get; set; } = string.Empty;
	}
}
