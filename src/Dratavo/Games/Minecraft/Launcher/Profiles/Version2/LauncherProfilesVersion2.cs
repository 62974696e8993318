/*
 * Models the format 2 profiles file, which adds a global Settings block, analytics fields and a
 * structured SelectedUser to the format 1 layout. The helper clears Profiles, replaces Settings
 * and sets SelectedProfile. Authentication data, the client token, the selected user and the
 * analytics values go back to disk as they were read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles.Version2
{
    [Obfuscation(ApplyToMembers = true)]
    public class LauncherProfilesVersion2 : ILauncherProfiles
    {
        /// <summary>
        /// Profiles and AuthenticationDatabase start empty; Settings and SelectedUser start null
        /// and are left out on save unless set or read.
        /// </summary>
        public LauncherProfilesVersion2()
        {
            Profiles = new Dictionary<string, LauncherProfileVersion2>();
            AuthenticationDatabase = new Dictionary<string, AuthenticationRecord_v2>();
        }

        [JsonProperty(PropertyName = "profiles")]
        public Dictionary<string, LauncherProfileVersion2> Profiles { get; set; }

        [JsonProperty(PropertyName = "clientToken")]
        public string ClientToken { get; set; }

        [JsonProperty(PropertyName = "authenticationDatabase")]
        public Dictionary<string, AuthenticationRecord_v2> AuthenticationDatabase { get; set; }

        /// <summary>
        /// An object here, unlike the plain string of format 1.
        /// </summary>
        [JsonProperty(PropertyName = "selectedUser")]
        public SelectedUser SelectedUser { get; set; }

        [JsonProperty(PropertyName = "launcherVersion")]
        public LauncherVersion LauncherVersion { get; set; }

        [JsonProperty(PropertyName = "selectedProfile")]
        public string SelectedProfile { get; set; }

        [JsonProperty(PropertyName = "settings")]
        public Settings Settings { get; set; }

        [JsonProperty(PropertyName = "analyticsToken")]
        public string AnalyticsToken { get; set; }

        /// <summary>
        /// Always written, even when zero, because null handling does not apply to ints.
        /// </summary>
        [JsonProperty(PropertyName = "analyticsFailcount")]
        public int AnalyticsFailcount { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class SelectedUser
    {
        [JsonProperty(PropertyName = "account")]
        public string Account { get; set; }

        [JsonProperty(PropertyName = "profile")]
        public string Profile { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class AuthenticationRecord_v2
    {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Display names per key; never initialized here, so it stays null unless present in the
        /// file.
        /// </summary>
        [JsonProperty(PropertyName = "profiles")]
        public Dictionary<string, AuthenticationProfile> Profiles { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class AuthenticationProfile
    {
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }
    }
}
