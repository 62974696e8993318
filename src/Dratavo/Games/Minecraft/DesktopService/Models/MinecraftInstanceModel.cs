/*
 * Describes a Minecraft game instance as JSON on top of the shared game-instance model. It adds
 * the base mod loader, play stats, modpack identity, memory settings and install details. Every
 * property has a private setter, and no code in this class assigns them. The JsonProperty
 * attribute is what lets Newtonsoft.Json set a private setter when reading JSON.
 */
using System;
using FenlaLia.Contract.Games;
using FenlaLia.Contract.IO;
using FenlaLia.Contract.Project;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft.DesktopService.Models
{
    public class MinecraftInstanceModel : GameInstanceModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftModloaderVersionModel BaseModLoader { get; private set; }

        /// <summary>
        /// NullValueHandling.Ignore only drops null values, and a bool can never be null. So
        /// IsUnlocked is written even when false, and the same holds for the int properties further
        /// down.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsUnlocked { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftInstanceStatsModel Stats { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Author { get; private set; }

        [JsonProperty]
        public bool IsUpdateAvailable { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ModpackProjectID { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ModpackFileID { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ModpackVersion { get; private set; }

        [JsonProperty]
        public bool IsUserCreated { get; private set; }

        [JsonProperty]
        public DateTime InstallDate { get; private set; }

        [JsonProperty]
        public bool IsMemoryOverride { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int AllocatedMemory { get; private set; }

        /// <summary>
        /// Being nullable, RecommendedRam is left out of the JSON when it has no value, unlike
        /// AllocatedMemory, which is written even as 0.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? RecommendedRam { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftMemoryAllocatedType? MemoryAllocatedType { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ProfileImagePath { get; private set; }

        [JsonProperty]
        public bool IsVanilla { get; private set; }

        /// <summary>
        /// This is the only property without JsonProperty, so Newtonsoft.Json's default handling
        /// leaves its private setter unset when reading JSON.
        /// </summary>
        public int InstallSource { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public InstalledModModel InstalledAddon { get; private set; }
    }
}
