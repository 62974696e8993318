/*
 * JSON model of a launcher version with its name and two format numbers; missing numeric keys
 * deserialize as 0.
 */
using Dratavo.Radium.Minecraft.Models;
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Launcher.Profiles
{
    [Obfuscation(ApplyToMembers = true)]
    public class LauncherVersion
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "format")]
        public int Format { get; set; }

        [JsonProperty(PropertyName = "profilesFormat")]
        public int ProfilesFormat { get; set; }
    }
}
