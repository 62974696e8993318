/*
 * Declares the enumerations the client service models share. They cover bug report fields and
 * outcomes, cache file kinds, cloud backup restriction levels, sync group and backup results, game
 * key results, abuse report states and user grant outcomes. Several of these enums start at 1
 * rather than 0. A default-initialized field of one of those types therefore holds 0, which
 * matches no named member.
 */
namespace Dratavo.ClientService.Models
{
    public enum BugReportPlatform
    {
        Windows,
        Mac,
        iOS,
        Android,
        WindowsPhone
    }

    public enum BugReportPriority
    {
        /// <summary>
        /// Critical = 1 sets the rest implicitly: High is 2, Medium 3 and Low 4.
        /// </summary>
        Critical = 1,
        High,
        Medium,
        Low
    }

    public enum BugReportProcessType
    {
        Executable = 1,
        Library
    }

    public enum BugReportReason
    {
        None = 0,
        Bug,
        FeatureRequest,
        Login,
        Startup,
        Task,
        Patch,
        Other
    }

    public enum BugReportStatus
    {
        Successful = 0,
        InvalidData,
        OutOfDateClient,
        Error
    }

    public enum CacheFileType
    {
        None = 0,
        GameCache,
        CategoryCache
    }

    /* Cloud Backup */
    /* Restriction levels which govern who can access browse and download save backup files */
    public enum ESavedGameRestrictionLevel
    {
        /// <summary>
        /// Values run 1 through 3, so an unset field of this type is 0, which matches none of them.
        /// </summary>
        Disabled = 0x01,
        PremiumOnly = 0x02,
        AllUsers = 0x03
    }

    public enum ClientPlatform
    {
        Unknown = 0,
        Windows,
        Mac,
        iPhone,
        Android,
    }

    public enum CreateSyncGroupResult
    {
        Successful = 0,
        AlreadyExists,
        Failed
    }

    public enum GameKeyResultStatus
    {
        Successful = 0,
        CampaignEnded,
        Error
    }

    public enum JoinSyncGroupResult
    {
        Successful = 0,
        GroupNotFound,
        AlreadyInGroup,
        Failed
    }

    public enum LeaveSyncGroupResult
    {
        Successful = 0,
        GroupNotFound,
        ComputerNotFound,
        Failed
    }

    public enum NotificationRecipient
    {
        /// <summary>
        /// The values 1 and 2 are separate bits, but without a Flags attribute a combined value of
        /// 3 has no named member.
        /// </summary>
        PremiumUsers = 0x01,
        NonPremiumUsers = 0x02
    }

    public enum SaveBackupResult
    {
        Successful = 0,
        GroupNotFound,
        Failed,
        NoChangedDetected,
        NoMatchingFiles,
        InvalidSession
    }

    public enum SaveSyncSnapshotResult
    {
        Successful = 0,
        InstanceNotFound,
        Failed
    }

    public enum SaveSyncTransactionsResult
    {
        Successful = 0,
        InstanceNotFound,
        Failed
    }

    public enum UserAbuseReportReason
    {
        Unknown = 0,
        InappropriateContent = 1,
        Harassment = 2,
        Spam = 3,
        Other = 4
    }

    public enum UserAbuseReportRequestStatus
    {
        /// <summary>
        /// Here Error is 0, while in most other result enums 0 means success, so an unset status
        /// reads as Error.
        /// </summary>
        Error = 0,
        Successful = 1,
        Invalid = 2,
        NotFound = 3
    }

    public enum UserAbuseReportStatus
    {
        New = 1,
        UnderReview = 2,
        Resolved = 3,
        Declined = 4
    }

    public enum UserGrantStatus
    {
        Success = 1,
        Failed = 2,
        InvalidApiKey = 3
    }
}
