/*
 * Holds a snapshot of one game instance: its identity, install location, per-instance preferences,
 * sync profile, scan state, counters and mod folders. A small name-and-path type describes each
 * mod folder. Every value arrives through a single constructor call and is read back through
 * properties with private setters. Neither class has other methods, so construction is the only
 * call either one needs.
 */
using System;
using FenlaLia.Contract.Games.Instance;
using FenlaLia.Contract.Games.Sync;
using Dratavo.Domain.Games.Instance;

namespace FenlaLia.Contract.Games {
	/// <summary>
	/// Immutable view of a game instance; state is set only through the constructor.
	/// </summary>
	public class GameInstanceModel {
		/// <summary>
		/// Because every setter is private, changing any value means building a new
		/// GameInstanceModel and passing all 23 constructor arguments again.
		/// </summary>
		public string guid { get; private set; }
		public string name { get; private set; }
		public string imageUrl { get; private set; }
		public string installPath { get; private set; }
		public int gameID { get; private set; }
		public bool isEnabled { get; private set; }

		public ReleaseType preferenceReleaseType { get; private set; }
		public bool preferenceAlternateFile { get; private set; }
		public bool preferenceDeleteOrphanedDependencies { get; private set; }
		public bool preferenceDeleteSavedVariables { get; private set; }
		public bool preferenceAutoInstallUpdates { get; private set; }
		public string preferenceModdingFolderPath { get; private set; }
        /// <summary>
        /// The constructor's parameter order differs from this declaration order; for example,
        /// gameVersionTypeId follows gameVersion there. Positional callers must follow the
        /// parameters, not these properties.
        /// </summary>
        public string gameVersion { get; private set; }
		public AddonSyncProfileModel syncProfile { get; private set; }
		public GameInstanceScanStatus scanStatus { get; private set; }
		public int installedAddonCount { get; private set; }
		/// <summary>
		/// Null is accepted and stored as given, with no default substituted.
		/// </summary>
		public int? gameVersionTypeId { get; private set; }
		/// <summary>
		/// The DateTime is stored as passed, with no conversion of its Kind to UTC or local time.
		/// </summary>
		public DateTime lastRefreshAttempt { get; private set; }
        public InstanceMigrationInfoModel migrationInfo { get; private set; }
        public string profileImagePath { get; private set; }
		public int pendingProjectUpdates { get; private set; }
		public GameInstanceModFolderModel[] modFolders { get; private set; }
		public bool isModpack { get; private set; }

		/// <summary>
		/// The mod folder array parameter is stored under the property name modFolders; the array
		/// is not copied.
		/// </summary>
		public GameInstanceModel(
			string guid,
			string name,
			string imageUrl,
			string installPath,
			int gameID,
			bool isEnabled,
			ReleaseType preferenceReleaseType,
			bool preferenceAlternateFile,
			bool preferenceDeleteOrphanedDependencies,
			bool preferenceDeleteSavedVariables,
			bool preferenceAutoInstallUpdates,
			string preferenceModdingFolderPath,
            string gameVersion,
			int? gameVersionTypeId,
			AddonSyncProfileModel syncProfile,
			int installedAddonCount,
			DateTime lastRefreshAttempt,
			GameInstanceScanStatus scanStatus,
			InstanceMigrationInfoModel migrationInfo,
			string profileImagePath,
			int pendingProjectUpdates,
			GameInstanceModFolderModel[] gameInstanceModFolderModels,
			bool isModpack
			) {

            // The constructor performs no null, empty or range checks, so null strings or negative
            // counts such as installedAddonCount = -1 are stored unchanged.
            this.guid = guid;
			this.name = name;
			this.imageUrl = imageUrl;
			this.installPath = installPath;
			this.gameID = gameID;
			this.isEnabled = isEnabled;
			this.preferenceReleaseType = preferenceReleaseType;
			this.preferenceAlternateFile = preferenceAlternateFile;
			this.preferenceDeleteOrphanedDependencies = preferenceDeleteOrphanedDependencies;
			this.preferenceDeleteSavedVariables = preferenceDeleteSavedVariables;
			this.preferenceAutoInstallUpdates = preferenceAutoInstallUpdates;
			this.preferenceModdingFolderPath = preferenceModdingFolderPath;
			// isEnabled is assigned a second time with the same value, so removing either
			// assignment alone changes nothing.
			this.isEnabled = isEnabled;
            this.gameVersion = gameVersion;
			this.gameVersionTypeId = gameVersionTypeId;
			this.syncProfile = syncProfile;
			this.installedAddonCount = installedAddonCount;
			this.lastRefreshAttempt = lastRefreshAttempt;
			this.scanStatus = scanStatus;
			this.migrationInfo = migrationInfo;
			this.profileImagePath = profileImagePath;
			this.pendingProjectUpdates = pendingProjectUpdates;
			// Callers using named arguments must write gameInstanceModFolderModels, the parameter
			// name, not modFolders.
			this.modFolders = gameInstanceModFolderModels;
			this.isModpack = isModpack;
		}
	}
}

namespace FenlaLia.Contract.Games
{
	/// <summary>
	/// Like the class above, it only stores the two strings it receives, without validating or
	/// normalizing the path.
	/// </summary>
	public class GameInstanceModFolderModel
	{
		public string name { get; private set; }
		public string path { get; private set; }
		public GameInstanceModFolderModel(
			string name,
			string path
			)
		{
			this.name = name;
			this.path = path;
		}
	}
}
