namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Lists the possible statuses of a login.
	/// </summary>
	public enum AuthenticationStatus
	{
		/// <summary>
		/// Success.
		/// </summary>
		Successful = 0,

		/// <summary>
		/// The authentication service could not be reached.
		/// </summary>
		Offline = 1,

		/// <summary>
		/// The client's own files are damaged, so it cannot log in.
		/// </summary>
		ClientCorrupted = 2
	}
}
