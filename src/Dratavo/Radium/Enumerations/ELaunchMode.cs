/*
 * Sets explicit values 0 to 3 for the launch modes, so their numbers stay fixed if the members are
 * reordered.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum ELaunchMode
	{
		Normal = 0,
		Trayed = 1,
		Minimized = 2,
		Background = 3
	}

	// ==================================================
}
