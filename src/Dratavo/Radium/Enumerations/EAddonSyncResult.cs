/*
 * Starts at Successful = 1, so the other members are 2 to 4 and the default 0 matches no member.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum EAddonSyncResult
	{
		Successful = 1,
		NotReady,
		HasPendingTransactions,
		UnhandledException
	}

	// ==================================================
}
