/*
 * Named mod states with fixed integer values that are not contiguous.
 */
namespace FenlaLia.Contract.Modpacks
{
	public enum ModStatus
	{
		OutOfDate = 3,
		RecentlyUpdated = 4,
		Normal = 5,
		WorkingCopy = 6,
		Ignored = 7,
		Pending = 10,
	}
}
