
/*
 * Defines reasons for voice audio device, session and user changes. This AudioDevicesChangedReason
 * has only Initialized and is a separate type from the one in Models.AudioDevices, so code
 * importing both namespaces must qualify the name.
 */
namespace Dratavo.Radium.Desktop.Models.Voice
{
    // ==================================================

    public enum AudioDevicesChangedReason
    {
        Initialized,
    }

    // --------------------------------------------------

    public enum SessionUpdatedReason
    {
        /// <summary>
        /// Values run from 0 to 6: one initial load followed by updates to single session fields.
        /// </summary>
        Initialized,
        UpdateVoiceConnectionInfo,
        UpdateInviteUrl,
        UpdateState,
        UpdateType,
        UpdatePing,
        UpdateJoinDateTime
    }

    // --------------------------------------------------

    public enum UsersChangedReason
    {
        /// <summary>
        /// Members are grouped by Add, Update and Remove prefixes and numbered 0 to 16 in
        /// declaration order. The last member, 16, covers adding and removing in one change.
        /// </summary>
        Initialized,
        AddUserThatJoined,
        AddUsersWhenUsersListUpdated,
        AddPendingUsers,
        UpdateUserInviteStatusFriendVoiceDecline,
        UpdateUserInviteStatusGroupVoiceDecline,
        UpdateUserInviteStatusChangedRemovePendingUsers,
        UpdateUserNameAvatarGameInfo,
        UpdateUserIsTalking,
        UpdateUserIsMuted,
        UpdateUserVolume,
        RemoveUserThatLeft,
        RemoveAfterVoiceDecline,
        RemovePendingUsersPeriodicTask,
        RemoveUsersAfterFailedToConnect,
        RemoveAfterServerDisconnectResetUsers,
        AddAndRemoveUsersWhenJoiningSession
    }

    // ==================================================
}
