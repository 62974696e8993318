using System;

namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// A profile (record of settings and file consistency) for a synced game instance.
    /// </summary>
    public interface ISyncProfile
    {
        /// <summary>
        /// The game instance this profile belongs to, null if it has not been set for this profile yet.
        /// </summary>
        SyncedGameInstance SyncedGameInstance { get; }

        /// <summary>
        /// The unique id of the synced game instance this profile was made for.
        /// </summary>
        Guid GameInstanceGuid { get; }

        /// <summary>
        /// True when the sync profile is ready to synchronize operations.
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// True when the instance for this a sync profile is configured properly in the Sync group.
        /// </summary>
        bool IsConfigured { get; }

        /// <summary>
        /// True if the backup of the instance has a valid sync transaction file.
        /// </summary>
        bool IsBackupConfigured { get; }

        /// <summary>
        /// Preference for if the sync operation should automatically delete any addons not belonging to the group.
        /// </summary>
        bool PreferenceAutoDelete { get; }

        /// <summary>
        /// Preference for if the sync operation should automatically sync and resolve all changes.
        /// </summary>
        bool PreferenceAutoSync { get; }

        /// <summary>
        /// Preference for if the sync operation should backup saved variables.
        /// </summary>
        bool PreferenceBackupSavedVariables { get; }

        /// <summary>
        /// Preference for if syncing is enabled for this profile.
        /// </summary>
        bool PreferenceEnabled { get; }

        /// <summary>
        /// The last date a sync finished successfully.
        /// </summary>
        DateTime LastSyncDate { get; }

        /// <summary>
        /// A string representation of <see cref="LastSyncDate"/> for display.
        /// </summary>
        string DisplayLastSyncDate { get; }

        /// <summary>
        /// A string representation of the last date a sync backup was completed successfully.
        /// </summary>
        string DisplayLastBackupDate { get; }
    }
}
