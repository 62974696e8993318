/*
 * JSON models for the minecraft section of a modpack manifest, added to the base Manifest: game
 * version, extra Java arguments keyed by name, mod loader entries and a libraries string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dratavo.Common.Base;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class MinecraftModpackManifest : Manifest
    {
        [JsonProperty(PropertyName = "minecraft")]
        public MinecraftModpackManifestGameSettings Minecraft { get; set; }
    }

    public class MinecraftModpackManifestGameSettings : BaseClass
    {
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "additionalJavaArgs")]
        public Dictionary<string, string> AdditionalJavaArgs { get; set; }

        /// <summary>
        /// List order is kept as in the JSON; nothing here requires exactly one primary entry.
        /// </summary>
        [JsonProperty(PropertyName = "modLoaders")]
        public List<MinecraftModpackManifestModloader> ModLoaders { get; set; }

        [JsonProperty(PropertyName = "libraries")]
        public string Libraries { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class MinecraftModpackManifestModloader
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        /// <summary>
        /// Nullable so a missing primary key stays null and can be told apart from an explicit
        /// false.
        /// </summary>
        [JsonProperty(PropertyName = "primary")]
        public bool? Primary { get; set; }
    }
}
