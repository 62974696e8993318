/*
 * Declares a read-only view of one mod list entry, plus an outcome code for migrating user
 * settings and game instances.
 */
using Dratavo.Radium.Enumerations;


namespace Dratavo.Radium.Desktop.Models.Addons
{
    // ==================================================

    public interface IModlistItem
    {
        string Name { get; }
        string PrimaryAuthor { get; }
        string FileName { get; }

        /// <summary>
        /// This is declared get-only, so the interface gives callers no way to change whether an
        /// entry is enabled.
        /// </summary>
        bool IsEnabled { get; }
    }

    /// <summary>
    /// Each failure value names the migration step that failed and its cause.
    /// </summary>
    public enum MigrationStatus
    {
        /// <summary>
        /// Success is the first member, so it is also the default value of a status field that was
        /// never set.
        /// </summary>
        Success,
        Failure,
        FailureMigratingUserSettings,
        FailureMigratingUserSettingsFileDidNotExist,
        FailureMigratingUserSettingsParsing,
        FailureMigratingUserSettingsReading,
        FailureMigratingUserSettingsWriting,
        FailureMigratingGameInstances,
        FailureMigratingGameInstancesFileDidNotExist,
        FailureMigratingGameInstancesParsing,
        FailureMigratingGameInstancesWriting,
        FailureMigratingGameInstancesMerging
    }

    // ==================================================
}
