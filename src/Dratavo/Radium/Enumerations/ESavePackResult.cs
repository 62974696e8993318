/*
 * Reports the outcome of saving a pack, from Successful at 0 to Failed at 3.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum ESavePackResult
	{
		Successful,
		TooManyAddons,
		FileAlreadyExists,
		Failed
	}

	// ==================================================
}
