/*
 * Data model for one profile entry in a version 2 launcher profiles file, mapped by
 * Newtonsoft.Json to camel-case keys; it holds no logic.
 */
using Dratavo.Common.Base;
using Dratavo.Common.Security;
using Dratavo.Radium.Minecraft.Launcher;
using Dratavo.Radium.Utilities;
using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.Radium.Minecraft.Launcher.Profiles.Version2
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

        /// <summary>
        /// Uses the shared Resolution type rather than the ResolutionVersion1 class of the version
        /// 1 model.
        /// </summary>
        [JsonProperty(PropertyName = "resolution")]
        public Resolution Resolution { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Created and LastUsed are non-nullable DateTime, so a profile whose JSON lacks these keys
        /// keeps DateTime.MinValue after deserialization.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public DateTime Created { get; set; }

        [JsonProperty(PropertyName = "lastUsed")]
        public DateTime LastUsed { get; set; }
    }
}
