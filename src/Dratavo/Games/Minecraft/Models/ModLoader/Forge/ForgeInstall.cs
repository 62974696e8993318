/*
 * Defines the JSON shapes read from Forge installer profiles with Newtonsoft.Json. Every property
 * is optional, and null values are skipped on both reading and writing. Nested types follow the
 * JSON layout, such as libraries[].downloads.artifact.path.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft.Models.ModLoader.Forge
{
    /// <summary>
    ///     install_profile.json for Forge v2 installers
    /// </summary>
    public class ForgeInstallProfile_v2
    {
        [JsonProperty("path", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; set; }

        [JsonProperty("minecraft", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Minecraft { get; set; }

        /// <summary>
        /// Each data entry is keyed by name and holds only a client-side value.
        /// </summary>
        [JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IDictionary<string, DATA_ITEM> Data { get; set; }

        /// <summary>
        /// Processor entries are kept in file order as they appear in the JSON list.
        /// </summary>
        [JsonProperty("processors", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<Processor> Processors { get; set; }

        [JsonProperty("libraries", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<ForgeInstallProfile_v2_Library> Libraries { get; set; }
    }

    /// <summary>
    /// Only the "client" member is mapped; any other members of a data entry are ignored on read.
    /// </summary>
    public class DATA_ITEM
    {
        [JsonProperty("client", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Client { get; set; }
    }

    /// <summary>
    /// A v2 library reaches its file through "downloads", then "artifact", which holds a path and
    /// URL.
    /// </summary>
    public class ForgeInstallProfile_v2_Library
    {
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("downloads", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Downloads Downloads { get; set; }
    }

    public class Artifact
    {
        [JsonProperty("path", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; set; }

        [JsonProperty("url", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }
    }

    public class Downloads
    {
        [JsonProperty("artifact", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Artifact Artifact { get; set; }
    }

    /// <summary>
    /// The older layout lists libraries with a name and a base URL only, with no downloads block.
    /// </summary>
    public class ForgeInstallProfileVersionInfo
    {
        [JsonProperty("libraries", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<ForgeInstallProfileLibrary> Libraries { get; set; }
    }

    /// <summary>
    ///     The library needed for the installer library
    /// </summary>
    public class ForgeInstallProfileLibrary
    {
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("url", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }
    }
}
