namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Lists the possible statuses of a register user result.
	/// </summary>
	public enum RegisterUserStatus
	{
		/// <summary>
		/// Success.
		/// </summary>
		Successful = 0,

		/// <summary>
		/// The email is already in use.
		/// </summary>
		EmailInUse = 1,

		/// <summary>
		/// The username is already in use.
		/// </summary>
		UsernameInUse = 2,

		/// <summary>
		/// The client has insufficient permissions to perform the operation.
		/// </summary>
		InsufficientPermissions = 3,

		/// <summary>
		/// The profile is invalid.
		/// </summary>
		InvalidProfile = 4,

		/// <summary>
		/// The username is invalid.
		/// </summary>
		InvalidUsername = 5,

		/// <summary>
		/// The network sign up site is invalid.
		/// </summary>
		InvalidNetworkSite = 6,

		/// <summary>
		/// The password is invalid.
		/// </summary>
		InvalidPassword = 7,

		/// <summary>
		/// An unknown error occurred.
		/// </summary>
		UnknownError = 8
	}
}
