/*
 * Holds the launcherVersion object of format 1 and 2 files; GetLauncherProfileType reads
 * profilesFormat from the raw JSON rather than through this class.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles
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
