/*
 * Event-name strings passed to IAnalyticsService together with an AnalyticsEvent. Changing a value
 * changes the name the receiver records, while renaming a constant does not.
 */
namespace Dratavo.Domain.Analytics
{
    public static class AnalyticsEventType
    {
        public const string CfAppModpackInstallSummary = "cf_app_modpack_install_summary";
        public const string CfGeneralErrorV2 = "cf_error_v2";
        public const string CfFileHashVerificationFailed = "cf_app_file_missing_hash";
        public const string cfReusedDiskSize = "cf_app_reused_disk_size";
        public const string CfFileApplyDiffPatchFailed = "cf_app_file_apply_diff_patch_failed";
        public const string CfFileApplyDiffPatchSucceeded = "cf_app_file_apply_diff_patch_succeeded";
    }
}
