/*
 * One format 2 profile entry. The helper fills the name, type, version id, timestamps, Java
 * settings and resolution. Null strings and a null Resolution are omitted on save, while Created
 * and LastUsed are always written.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles.Version2
{
    [Obfuscation(ApplyToMembers = true)]
    public class LauncherProfileVersion2
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "gameDir")]
        public string GameDir { get; set; }

        [JsonProperty(PropertyName = "javaDir")]
        public string JavaDir { get; set; }

        [JsonProperty(PropertyName = "lastVersionId")]
        public string LastVersionId { get; set; }

        [JsonProperty(PropertyName = "javaArgs")]
        public string JavaArgs { get; set; }

        [JsonProperty(PropertyName = "resolution")]
        public Resolution Resolution { get; set; }

        /// <summary>
        /// Set to "custom" by InsertProfile and to "latest-release" by SetVanillaLauncherProfile.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "created")]
        public DateTime Created { get; set; }

        [JsonProperty(PropertyName = "lastUsed")]
        public DateTime LastUsed { get; set; }
    }
}
