/*
 * Starts at Success = 1, so the failure statuses run from 2 to 5 and the default 0 matches no
 * member.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum EScanResultStatus
	{
		Success = 1,
		DirectoryNotFound,
		EmptyDirectory,
		SecurityException,
		UnknownException
	}

	// ==================================================
}
