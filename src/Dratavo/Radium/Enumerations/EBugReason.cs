/*
 * Lists bug report reasons, with None at 0 as the default and Other last at 7.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum EBugReason
	{
		None,
		Bug,
		FeatureRequest,
		Login,
		Startup,
		Task,
		Patch,
		Other
	}

	// ==================================================
}
