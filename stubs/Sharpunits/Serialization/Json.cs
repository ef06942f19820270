// A stand-in for the Sharpunits.Serialization library, which no package registry serves: only the
// two members that the client calls, handing on to System.Text.Json with the web defaults, so it
// reads and writes the camelCase names that ASP.NET uses.
using System.Text.Json;

namespace Sharpunits.Serialization
{
	/// <summary>
	///     JSON serialisation.
	/// </summary>
	public static class Json
	{
		private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

		/// <summary>
		///     Serialises an object to JSON.
		/// </summary>
		/// <param name="obj">Object to serialise.</param>
		/// <typeparam name="T">Object type.</typeparam>
		/// <returns>The JSON text.</returns>
		public static string Serialize<T>(T obj)
		{
			return JsonSerializer.Serialize(obj, Options);
		}

		/// <summary>
		///     Deserialises JSON to an object.
		/// </summary>
		/// <param name="json">JSON text.</param>
		/// <typeparam name="T">Object type.</typeparam>
		/// <returns>The object, or default when there is no text.</returns>
		public static T? Deserialize<T>(string? json)
		{
			return json == null ? default : JsonSerializer.Deserialize<T>(json, Options);
		}
	}
}
