/*
 * Describes one entry of Mod.LatestFilesIndexes: a game version string tied to a file id and file
 * name, with a game version type id, a release type and a mod loader.
 */
using Dratavo.Server.Contract.Minecraft;
using Newtonsoft.Json;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Server.Contract.Mods
{
    public class LatestFilesIndexes 
    {
        /// <summary>
        /// Kept as a raw string; no version parsing or comparison happens here.
        /// </summary>
        [JsonProperty("gameVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string GameVersion { get; set; }

        [JsonProperty("fileId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int FileId { get; set; }

        [JsonProperty("fileName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string FileName { get; set; }

        [JsonProperty("gameVersionTypeId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int GameVersionTypeId { get; set; }

        /// <summary>
        /// This and ModLoader are domain enums; when either key is absent the property keeps its
        /// default enum value.
        /// </summary>
        [JsonProperty("releaseType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ProjectFileReleaseType ReleaseType {
			get;
			set;
		}

        [JsonProperty("modLoader", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ModLoaderType ModLoader { get; set; }
    }
}
