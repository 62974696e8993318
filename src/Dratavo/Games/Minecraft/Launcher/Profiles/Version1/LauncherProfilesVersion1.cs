/*
 * Models the format 1 profiles file: profiles keyed by name, the selected profile name, account
 * data and the launcherVersion block. The profile helper clears Profiles, adds one entry and sets
 * SelectedProfile. The client token, authentication records and selected user go back to disk as
 * they were read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles.Version1
{
    [Obfuscation(ApplyToMembers = true)]
    public class LauncherProfilesVersion1 : ILauncherProfiles
    {
        /// <summary>
        /// Both dictionaries start empty, so a new object can take a profile at once, and reading a
        /// file without these keys keeps the empty ones.
        /// </summary>
        public LauncherProfilesVersion1()
        {
            Profiles = new Dictionary<string, LauncherProfileVersion1>();
            AuthenticationDatabase = new Dictionary<string, AuthenticationRecord_v1>();
        }

        /// <summary>
        /// Keyed by profile name; the helper adds each profile under its own Name.
        /// </summary>
        [JsonProperty(PropertyName = "profiles")]
        public Dictionary<string, LauncherProfileVersion1> Profiles { get; set; }

        [JsonProperty(PropertyName = "selectedProfile")]
        public string SelectedProfile { get; set; }

        [JsonProperty(PropertyName = "clientToken")]
        public string ClientToken { get; set; }

        [JsonProperty(PropertyName = "authenticationDatabase")]
        public Dictionary<string, AuthenticationRecord_v1> AuthenticationDatabase { get; set; }

        [JsonProperty(PropertyName = "selectedUser")]
        public string SelectedUser { get; set; }

        [JsonProperty(PropertyName = "launcherVersion")]
        public LauncherVersion LauncherVersion { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class AuthenticationRecord_v1
    {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "userid")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }
    }
}
