/*
 * Names premium features with implicit values 0 to 5, so adding a member anywhere but the end
 * renumbers every member after it.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum EPremiumFeature
	{
		UpdateAll,
		QueueUpdate,
		AddonSync,
		SettingsBackup,
        FastDownloads,
        SavedGames
	}

	// ==================================================
}
