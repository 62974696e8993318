/*
 * Status codes a client service returns. Successful is one result, UnknownException covers
 * unexpected failures, and each other member is named for the operation it belongs to and the
 * specific failure it reports.
 */
namespace Dratavo.ClientService.Models {
    public enum ServiceResponseStatus {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no member. Each later member counts
        /// up by one: UnknownException is 2 and JoinSyncGroup_GroupNotFound is 3. Inserting or
        /// reordering members shifts every value after that point.
        /// </summary>
        Successful = 1,
        UnknownException,

        JoinSyncGroup_GroupNotFound,
        JoinSyncGroup_AlreadyInGroup,

        CreateSyncGroup_GroupAlreadyExists,

        LeaveSyncGroup_GroupNotFound,
        LeaveSyncGroup_ComputerNotFound,

        SaveSyncSnapshot_GroupNotFound,

        SaveSyncTransactions_GroupNotFound,

        DeleteSavedGame_SavedGameNotFound,

        DeleteSavedGameRevision_SavedGameNotFound,
        DeleteSavedGameRevision_RevisionNotFound,

        SetSavedGameStatus_SavedGameNotFound,

        SetSavedGameName_SavedGameNotFound,

        SetSavedGameDescription_SavedGameNotFound,

        SetSavedGameDefaultRevision_SavedGameNotFound,
        SetSavedGameDefaultRevision_RevisionNotFound,

        SetSavedGameFavoriteRevision_SavedGameNotFound,
        SetSavedGameFavoriteRevision_RevisionNotFound,

        UserOrSlotsAvailable_NoCloudSlotsAvailable
    }
}
