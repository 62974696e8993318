using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Models.ModLoader.Forge
{
    #region FORGE JSON CLASSES

    /// <summary>
    /// JSON Object for Forge v1 package, for a given artifact
    /// </summary>
    public class Artifact
    {
        /// <summary>
        /// Path to the forge library jar, only Maven Path, need to pre-append the destination path
        /// </summary>
        [JsonProperty("path", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; set; }

        /// <summary>
        /// URL to the forge library
        /// </summary>
        [JsonProperty("url", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }
    }

    /// <summary>
    /// Forge Data item
    /// </summary>
    public class DATA_ITEM
    {
        /// <summary>
        /// Package of client mapping
        /// </summary>
        [JsonProperty("client", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Client { get; set; }
    }

    /// <summary>
    /// JSON Object for Forge v1 package, for a given download
    /// </summary>
    public class Downloads
    {
        /// <summary>
        /// <see cref="Artifact"/> for the download
        /// </summary>
        [JsonProperty("artifact", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Artifact Artifact { get; set; }
    }

    /// <summary>
    /// JSON Object for forge Version Info 
    /// </summary>
    public class ForgeInstallProfileLibrary
    {
        /// <summary>
        /// File Name (maven)
        /// </summary>
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// Url for Library, may be null, see <see cref="Downloads"/> if null for object with most information
        /// </summary>
        [JsonProperty("url", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }
    }

    /// <summary>
    /// Forge v1 JSON Object for Version Info inside Profiles
    /// </summary>
    public class ForgeInstallProfileVersionInfo
    {
        /// <summary>
        /// List of <see cref="ForgeInstallProfileLibrary"/>, this doesn't have Launcher Meta
        /// </summary>
        [JsonProperty("libraries", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<ForgeInstallProfileLibrary> Libraries { get; set; }
    }
    #endregion
}
