/*
 * Models the format 3 profiles file, which has only profiles, settings and a top-level version
 * number, with no selected profile or account data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles.Version3
{
    [Obfuscation(ApplyToMembers = true)]
    public class LauncherProfilesVersion3 : ILauncherProfiles
    {
        public LauncherProfilesVersion3()
        {
            Profiles = new Dictionary<string, LauncherProfileVersion3>();
        }

        [JsonProperty(PropertyName = "profiles")]
        public Dictionary<string, LauncherProfileVersion3> Profiles { get; set; }

        [JsonProperty(PropertyName = "settings")]
        public Settings Settings { get; set; }

        /// <summary>
        /// Read by GetLauncherProfileType to choose this class; a newly created object saves 0,
        /// which also maps back to format 3.
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public int Version { get; set; }
    }
}
