/*
 * Gives addon statuses fixed, non-contiguous values from 3 to 10, so 0, 8 or 9 match no member.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum EAddOnStatus
	{
		OutOfDate = 3,
		RecentlyUpdated = 4,
		Normal = 5,
		WorkingCopy = 6,
		Ignored = 7,
		Pending = 10
	}

	// ==================================================
}
