/*
 * Describes one mod loader version record as stored in JSON, mapping camelCase keys such as
 * forgeVersion and downloadUrl onto read-only properties through Newtonsoft.Json attributes. Every
 * property uses Required.Default, so a missing key is accepted and leaves the property at its type
 * default: null, false, or the enum's zero value. NullValueHandling.Ignore skips explicit nulls
 * when reading and omits null properties when writing.
 */
using System;
using Dratavo.Domain.Minecraft.ModLoader;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft
{
    /// <summary>
    /// Setters are private, but Json.NET can still assign them because each property carries a
    /// JsonProperty attribute, so instances are filled by deserialization rather than by callers.
    /// </summary>
    public class MinecraftModLoaderVersionLocalDatabaseModel
    {
        [JsonProperty("forgeVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ForgeVersion { get; private set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; private set; }

        [JsonProperty("type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ModLoaderType Type { get; private set; }

        [JsonProperty("downloadUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DownloadUrl { get; private set; }

        [JsonProperty("filename", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Filename { get; private set; }

        [JsonProperty("installMethod", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ModLoaderInstallMethod InstallMethod { get; private set; }

        [JsonProperty("latest", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool Latest { get; private set; }

        [JsonProperty("recommended", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool Recommended { get; private set; }

        /// <summary>
        /// VersionJson, AdditionalFilesJson and InstallProfileJson are typed as string, so whatever
        /// they hold stays unparsed text at this level.
        /// </summary>
        [JsonProperty("versionJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string VersionJson { get; private set; }

        [JsonProperty("librariesInstallLocation", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string LibrariesInstallLocation { get; private set; }

        [JsonProperty("minecraftVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MinecraftVersion { get; private set; }

        [JsonProperty("additionalFilesJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string AdditionalFilesJson { get; private set; }

        [JsonProperty("installProfileJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string InstallProfileJson { get; private set; }
    }
}
