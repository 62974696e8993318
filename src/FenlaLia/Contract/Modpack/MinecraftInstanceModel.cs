using FenlaLia.Contract.Games;
using FenlaLia.Contract.Games.Instance;
using FenlaLia.Contract.Games.Sync;
using Dratavo.Domain.Games.Instance;
using FenlaLia.Contract.IO;
using FenlaLia.Contract.Mods.Files;
using FenlaLia.Contract.Modpack;
using FenlaLia.Contract.Project;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Game instance model specific to Minecraft mod packs
    /// </summary>
    public class MinecraftInstanceModel : GameInstanceModel {
        /// <summary>
        /// The version of the modloader that the instance is using, but the modloader version string and is-installed flags have not been set
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftModloaderVersionModel BaseModLoader { get; private set; }

        /// <summary>
        /// Stats around the instances usage
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftInstanceStatsModel Stats { get; private set; }

        /// <summary>
        /// Were the mods for the instances locked from external updates
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsUnlocked { get; private set; }

        /// <summary>
        /// The author of the modpack
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Author { get; private set; }

        /// <summary>
        /// Does the file have an update available
        /// </summary>
        [JsonProperty]
        public bool IsUpdateAvailable { get; private set; }

        /// <summary>
        /// The dratavo project id of the modpack used to install this instance
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ModpackProjectID { get; private set; }

        /// <summary>
        /// The dratavo file id of the modpack used to install this instance
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ModpackFileID { get; private set; }

        /// <summary>
        /// The display version of the modpack
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ModpackVersion { get; private set; }

        /// <summary>
        /// Is the modpack a user created modpack
        /// </summary>
        [JsonProperty]
        public bool IsUserCreated { get; private set; }

        /// <summary>
        /// The date the instance was installed
        /// </summary>
        [JsonProperty]
        public DateTime InstallDate { get; private set; }

        /// <summary>
        /// Use the default java memory or the users override
        /// </summary>
        [JsonProperty]
        public bool IsMemoryOverride { get; private set; }

        /// <summary>
        /// The memory to allocated to the instance in amount of MB
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int AllocatedMemory { get; private set; }

        /// <summary>
        /// The InstalledMod for the core mod pack. This will be null for user created modpacks
        /// This will be null for user created modpacks
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public InstalledModModel InstalledAddon { get; private set; }

        /// <summary>
        /// Default profile image path
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ProfileImagePath { get; private set; }

        /// <summary>
        /// Whether or not this instance is a fingerprint scan that found a vanilla instance
        /// </summary>
        [JsonProperty]
        public bool IsVanilla { get; private set; }

        /// <summary>
        /// Left out of the JSON when null, meaning no allocation type has been chosen.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftMemoryAllocatedType? MemoryAllocatedType { get; private set; }

        /// <summary>
        /// Left out of the JSON when null, meaning no recommended amount is known.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? RecommendedRam { get; private set; }

        // Override string for passing custom jvm args
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string JavaArgsOverride { get; private set; }

        // Override environment variables for instance
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> EnvironmentVariablesOverride { get; private set; }

        /// <summary>
        /// Overriden path to minecraft-compatible java runtime for running MC
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string JavaVersionOverride { get; private set; }

        /// <summary>
        /// Recommended java major version to use for running this instance.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? RecommendedJavaVersion { get; private set; }

        /// <summary>
        /// This will return a string of patches, it is up to the client to match up compatible patch versions
        /// For Example Optifine is not compatible with Forge versions higher than 30
        /// Optifine and Optifine Optifabric 
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string[] Patches { get; private set; }

        /// <summary>
        /// Stored as an int from the InstallSource enum. It has no JsonProperty attribute, so a
        /// serializer does not set it through the private setter when reading JSON back.
        /// </summary>
        public int InstallSource { get; private set; }

        /// <summary>
        /// The syncing group that the instance is part of
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string GroupId { get; private set; }

        /// <summary>
        /// Casts preferenceReleaseType to ReleaseType, so the two enums must keep matching
        /// underlying values. The base constructor also receives profileImagePath; this class sets
        /// ProfileImagePath again below.
        /// </summary>
        public MinecraftInstanceModel(string guid, string name, string imageUrl, string installPath, int gameID, bool isEnabled, ProjectFileReleaseType preferenceReleaseType, bool preferenceAlternateFile, bool preferenceDeleteOrphanedDependencies, bool preferenceDeleteSavedVariables, bool preferenceAutoInstallUpdates, string preferenceModdingFolderPath, string gameVersion, AddonSyncProfileModel syncProfile, int installedAddonCount, DateTime lastRefreshAttempt, GameInstanceScanStatus scanStatus, InstanceMigrationInfoModel migrationInfoModel, string profileImagePath, string groupId, int pendingProjectUpdates, bool isVanilla, InstallSource installSource, bool isUnlocked, MinecraftInstanceStatsModel stats, string author, bool isMemoryOverride, int allocatedMemory, int? recommendedRam, MinecraftMemoryAllocatedType? memoryAllocatedType, bool isUpdateAvailable, int modpackProjectId, int modpackFileId, string modpackVersion, DateTime installDate, bool isUserCreated, MinecraftModloaderVersionModel baseModloader, InstalledModModel installedAddon, string javaArgsOverride, string javaVersionOverride, int? recommendedJavaVersion, Dictionary<string, string> environmentVariablesOverride, string[] patches, string defaultAttachmentUrl = null)
            : base(guid, name, imageUrl, installPath, gameID, isEnabled, (ReleaseType)preferenceReleaseType, preferenceAlternateFile, preferenceDeleteOrphanedDependencies, preferenceDeleteSavedVariables, preferenceAutoInstallUpdates, preferenceModdingFolderPath, gameVersion, null, syncProfile, installedAddonCount, lastRefreshAttempt, scanStatus, migrationInfoModel, profileImagePath, pendingProjectUpdates, null, true)
        {
            BaseModLoader = baseModloader;
            IsUnlocked = isUnlocked;
            Stats = stats;
            Author = author;
            IsMemoryOverride = isMemoryOverride;
            AllocatedMemory = allocatedMemory;
            RecommendedRam = recommendedRam;
            MemoryAllocatedType = memoryAllocatedType;
            IsUpdateAvailable = isUpdateAvailable;
            ModpackProjectID = modpackProjectId;
            ModpackFileID = modpackFileId;
            ModpackVersion = modpackVersion;
            InstallDate = installDate;
            IsUserCreated = isUserCreated;
            ProfileImagePath = profileImagePath;
            GroupId = groupId;
            IsVanilla = isVanilla;
            // Converts the enum to its underlying int to match the property type.
            InstallSource = (int)installSource;
            InstalledAddon = installedAddon;
            JavaArgsOverride = javaArgsOverride;
            EnvironmentVariablesOverride = environmentVariablesOverride;
            JavaVersionOverride = javaVersionOverride;
            RecommendedJavaVersion = recommendedJavaVersion;
            Patches = patches;
            DefaultAttachmentUrl = defaultAttachmentUrl;
        }

        /// <summary>
        /// Null unless a value is given. It has no JsonProperty attribute, so a private setter is
        /// not filled when deserializing.
        /// </summary>
        public string DefaultAttachmentUrl { get; private set; }
    }

    /// <summary>
    /// Usage statics for a modpack instance
    /// </summary>
    public class MinecraftInstanceStatsModel {
        /// <summary>
        /// Last played date. Null if has not been played
        /// </summary>
        public DateTime? LastPlayed { get; private set; }

        /// <summary>
        /// The number of times the instance has been launched
        /// </summary>
        public int PlayedCount { get; private set; }

        /// <summary>
        /// The amount in time the instance has been played in seconds
        /// </summary>
        public long TimePlayed { get; private set; }

        /// <summary>
        /// Goes through SetLastPlayed so that a default DateTime becomes null instead of being
        /// stored.
        /// </summary>
        public MinecraftInstanceStatsModel(DateTime? lastPlayed, int playedCount, long timePlayed) {
            SetLastPlayed(lastPlayed);
            PlayedCount = playedCount;
            TimePlayed = timePlayed;
        }

        /// <summary>
        /// Treats default(DateTime) as "never played": LastPlayed keeps its null value instead of
        /// holding a zero date. A null argument also leaves it null.
        /// </summary>
        void SetLastPlayed(DateTime? lastPlayed)
        {
            if (lastPlayed == default(DateTime))
                return;
            LastPlayed = lastPlayed;
        }
    }
}
