using System;

namespace Dratavo.Radium
{
	/// <summary>
	/// Any class that can track a user when going to a URL, should implement this
	/// </summary>
	public interface ITracker
	{
		/// <summary>
		/// Logs that we navigated to a location
		/// </summary>
		void Navigate();

		/// <summary>
		/// The address Navigate goes to.
		/// </summary>
		Uri Url { get; }

		/// <summary>
		/// ITracker does not extend IDisposable; Dispose is declared here directly.
		/// </summary>
		void Dispose();
	}
}
