/*
 * Extends the base game instance data with Minecraft details: base mod loader, memory settings,
 * lock and update flags, modpack identifiers, play and install dates, author and install token.
 * Every value is set once through the constructor, and the instance and image URL are passed on to
 * the base class. Properties marked with JsonProperty can be filled through their private setters
 * when Json.NET deserializes.
 */
using Dratavo.Minecraft.Models;
using Dratavo.Radium.Desktop.Models.Addons;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    public class MinecraftGameInstanceInfo : GameInstanceInfo
    {
        /// <summary>
        /// With NullValueHandling.Ignore, a null value is left out when serializing; on bool and
        /// DateTime properties this has no effect, because they can never be null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ModloaderVersionInfo BaseModLoader { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsUnlocked { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime LastPlayed { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Author { get; private set; }

        [JsonProperty]
        public bool IsUpdateAvailable { get; private set; }

        public int ModpackProjectID { get; private set; }

        public int ModpackFileID { get; private set; }

        public string ModpackVersion { get; private set; }

        public bool IsUserCreated { get; private set; }

        public InstallTokenInfo Token { get; private set; }

        public DateTime InstallDate { get; private set; }

        public bool IsMemoryOverride { get; private set; }

        public int AllocatedMemory { get; private set; }

        /// <summary>
        /// Note the argument order: the memory settings come right after the base mod loader, not
        /// in the order the properties are declared.
        /// </summary>
        public MinecraftGameInstanceInfo(Dratavo.Radium.IGameInstance instance, string imageUrl, ModloaderVersionInfo baseModloader, bool isMemoryOverride, int allocatedMemory, bool isUnlocked, DateTime lastPlayed, string author,
            bool isUpdateAvailable, int modpackProjectID, int modpackFileID, string modpackVersion, DateTime installDate, bool isUserCreated, InstallTokenInfo token) : base(instance, imageUrl)
        {
            BaseModLoader = baseModloader;

            IsUnlocked = isUnlocked;
            LastPlayed = lastPlayed;
            Author = author;
            IsMemoryOverride = isMemoryOverride;
            AllocatedMemory = allocatedMemory;
            IsUpdateAvailable = isUpdateAvailable;
            ModpackProjectID = modpackProjectID;
            ModpackFileID = modpackFileID;
            ModpackVersion = modpackVersion;
            InstallDate = installDate;
            IsUserCreated = isUserCreated;
            Token = token;
            InstallDate = installDate;
        }
    }
}
