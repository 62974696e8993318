namespace Dratavo.Radium
{
	/// <summary>
	/// The type of update check being performed
	/// </summary>
	public enum UpdateCheckType
	{
		/// <summary>
		/// No specified type
		/// </summary>
		None,
		/// <summary>
		/// Forceful, done by the user
		/// </summary>
		UserCheck,
		/// <summary>
		/// Non-user Forceful, done automatically
		/// </summary>
		Automatic,
		/// <summary>
		/// Passive, done by the app at startup
		/// </summary>
		Startup
	}
}
