namespace Dratavo.Domain.Analytics.Errors
{
    public enum GeneralErrorType
    {
        /// <summary>
        /// FileDownloadFailedAnalyticsEvent sends this member's name as error_id, so renaming it
        /// changes the sent data.
        /// </summary>
        FileDownloadTimeout,
        FileDownloadFailed,

        DatabaseInitializationError,
        DatabaseStartupError,
        DatabaseSaveOperationError,

        // Sent as error names by the tech services (Dratavo.TechService) and the host's startup (Dratavo.Plugin).
        Database,
        Timeout,
        SqliteInitializationFailed,
        ProjectStartupServiceInitializationFailed
    }
}
