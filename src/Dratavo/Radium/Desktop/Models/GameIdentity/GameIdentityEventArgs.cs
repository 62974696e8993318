/*
 * Defines why the set of game identities changed and why the identity prompt was updated.
 * IdentitiesChangedReason separates the initial load, adding an identity, single-field updates and
 * removing all, with values from 0 to 12. IdentityPromptUpdatedReason names four update causes,
 * numbered 0 to 3.
 */
namespace Dratavo.Radium.Desktop.Models.GameIdentity
{
    // ==================================================

    public enum IdentitiesChangedReason
    {
        Initialized,
        AddIdentity,
        UpdateName,
        UpdateRegion,
        UpdateIconUrl,
        UpdateIsVisibleOnProfile,
        UpdateSearchTerm,
        UpdateDescription,
        UpdateStatus,
        UpdatePlatform,
        UpdateLastPlayed,
        UpdateServer,
        RemoveAll,
    }

    // --------------------------------------------------

    public enum IdentityPromptUpdatedReason
    {
        UpdatePeriodicTaskDetectedIdentitiesAdded,
        UpdateServiceProxyDisconnected,
        UpdatePeriodicTaskDetectedNoRecentlyPlayed,
        UpdateFriendSyncDisabled
    }

    // ==================================================
}
