namespace Dratavo.Radium
{
	/// <summary>
	/// Results of app intialization
	/// </summary>
	public enum RadiumAppInitializationResult
	{
		/// <summary>
		/// Init result is successful
		/// </summary>
		Successful,
		/// <summary>
		/// There was an error in the logger
		/// </summary>
		LoggerError,
		/// <summary>
		/// The user should be prompted to update to a newer version of Radium, due to an update being available.
		/// </summary>
		UpdateAvailable
	}
}
