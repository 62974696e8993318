using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Models.ModLoader.Forge
{
    #region FORGE JSON CLASSES

    /// <summary>
    /// Forge v2 JSON Object for data values, utilized on install.
    /// </summary>
    public class ForgeInstallProfile_v2
    {
        /// <summary>
        /// Path to forge installer hypothetically in the .minecraft/libraries folder
        /// </summary>
        // ReSharper disable once StringLiteralTypo
        [JsonProperty("path", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; set; }

        /// <summary>
        /// Base Minecraft the instance to be installed against
        /// </summary>
        [JsonProperty("minecraft", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Minecraft { get; set; }

        /// <summary>
        /// Object containing DATA_ITEM
        /// </summary>
        [JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IDictionary<string, DATA_ITEM> Data { get; set; }

        /// <summary>
        /// Object containing Processor information
        /// </summary>
        [JsonProperty("processors", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<Processor> Processors { get; set; }

        /// <summary>
        /// List of File Names
        /// </summary>
        [JsonProperty("libraries", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<ForgeInstallProfile_v2_Library> Libraries { get; set; }
    }

    /// <summary>
    /// JSON Object for Forge v2 library.
    /// </summary>
    public class ForgeInstallProfile_v2_Library
    {
        /// <summary>
        /// File name of the forge entry.
        /// </summary>
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// File Name, may be null
        /// </summary>
        [JsonProperty("downloads", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Downloads Downloads { get; set; }
    }
    #endregion
}
