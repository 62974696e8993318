/*
 * Reports the result of adding a game instance, with Successful at 0 and three failure causes at 1
 * to 3.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum EAddGameInstanceStatus
	{
		Successful,
		DirectoryNotFound,
		InvalidDirectory,
		AlreadyExists
	}

	// ==================================================
}
