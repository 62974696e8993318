using System;
using Newtonsoft.Json;
using FenlaLia.Contract.Project;
using Newtonsoft.Json.Linq;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Request model for Modpack.Create
    /// </summary>
    public class CreateModpackRequestModel : BaseServiceRequest<CreateModpackRequestModel>
    {
        /// <summary>
        /// Id of the game
        /// </summary>
        [JsonProperty("gameId")]
        public string GameId { get; set; }

        /// <summary>
        /// Name of the modpack
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Author of the modpack
        /// </summary>
        [JsonProperty("author")]
        public string Author { get; set; }

        /// <summary>
        /// Minecraft version type of the modpack
        /// </summary>
        [JsonProperty("gameVersionTypeId")]
        public int? GameVersionTypeId { get; set; }

        /// <summary>
        /// Version string of the modpack e.g '1.12.2'
        /// </summary>
        [JsonProperty("gameVersion")]
        public string GameVersion { get; set; }

        /// <summary>
        /// String of the minecraft modloader version of the modpack e.g 'forge-14.23.5.2836'
        /// </summary>
        [JsonProperty("modloaderVersionString")]
        public string ModloaderVersionString  { get; set; }

        /// <summary>
        /// Profile image file path of the modpack
        /// </summary>
        [JsonProperty("profileImagePath")]
        public string ProfileImagePath { get; set; }

        /// <summary>
        /// Mods of the modpack to install
        /// </summary>
        [JsonProperty("modsToInstall")]
        public ProjectVersion[] ModsToInstall { get; set; }

        /// <summary>
        /// What launcher launched the modpack creation
        /// </summary>
        [JsonProperty("installSource")]
        public InstallSource InstallSource { get; set; }

        /// <summary>
        /// The sync group of the modpack
        /// </summary>
        [JsonProperty("groupId")]
        public string GroupId { get; set; }
    }
}
