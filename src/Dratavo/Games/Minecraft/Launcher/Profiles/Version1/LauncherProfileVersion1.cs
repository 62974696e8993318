/*
 * Maps one profile entry of a format 1 launcher_profiles.json through its JsonProperty names.
 * LauncherProfilesHelper fills the name, game folder, version, Java settings, resolution and
 * visibility text before saving, and any property still null is left out of the file.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles.Version1
{
    [Obfuscation(ApplyToMembers = true)]
    public class LauncherProfileVersion1
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "gameDir")]
        public string GameDir { get; set; }

        [JsonProperty(PropertyName = "lastVersionId")]
        public string LastVersionId { get; set; }

        [JsonProperty(PropertyName = "javaDir")]
        public string JavaDir { get; set; }

        [JsonProperty(PropertyName = "javaArgs")]
        public string JavaArgs { get; set; }

        /// <summary>
        /// The helper fills this by turning its integer width and height into strings.
        /// </summary>
        [JsonProperty(PropertyName = "resolution")]
        public ResolutionVersion1 Resolution { get; set; }

        /// <summary>
        /// LauncherProfilesHelper never sets this or PlayerUuid, so both stay null in the profiles
        /// it writes and are left out of the file.
        /// </summary>
        [JsonProperty(PropertyName = "allowedReleaseTypes")]
        public List<string> AllowedReleaseTypes { get; set; }

        [JsonProperty(PropertyName = "playerUUID")]
        public string PlayerUuid { get; set; }

        /// <summary>
        /// Holds one of the three phrases from GetLauncherVisibility.
        /// </summary>
        [JsonProperty(PropertyName = "launcherVisibilityOnGameClose")]
        public string LauncherVisibilityOnGameClose { get; set; }
    }
}
