namespace Installer.Models
{
	/// <summary>
	///     Progress of a download.
	/// </summary>
	public class ProgressData
	{
		/// <summary>
		///     Creates a progress report.
		/// </summary>
		/// <param name="current">Megabytes read so far.</param>
		/// <param name="total">Megabytes in all.</param>
		/// <param name="message">Message.</param>
		public ProgressData(int current, int total, string message)
		{
			Current = current;
			Total = total;
			Message = message;
		}

		/// <summary>
		///     Megabytes read so far.
		/// </summary>
		public int Current { get; }

		/// <summary>
		///     Megabytes in all.
		/// </summary>
		public int Total { get; }

		/// <summary>
		///     Message.
		/// </summary>
		public string Message { get; }
	}
}
