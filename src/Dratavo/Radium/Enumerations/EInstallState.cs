namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	/// <summary>
	/// This enum  is used to determine the state of
	/// the install via the client remote.
	/// </summary>
	public enum EInstallState
	{
		/// <summary>
		/// Members run in the order of a normal install, and Failed, Complete and Cancelled end it.
		/// </summary>
		None,
		Queued,
		GettingToken,
		Downloading,
		Unzipping,
		Failed,
		Complete,
		Cancelled
	}

	// ==================================================
}
