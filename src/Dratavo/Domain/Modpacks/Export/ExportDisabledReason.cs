namespace Dratavo.Domain.Modpacks.Export
{
    /// <summary>
    /// Describes a specific reason why a project is unavailable to export (For example: Cache, Retired, etc).
    /// </summary>
    public enum ExportDisabledReason
    {
        /// <summary>
        /// Zero is the default for a project with no specific reason.
        /// </summary>
        Unknown = 0,
        CacheFolder = 1,
        ExcludedByDefault = 2
    }
}
