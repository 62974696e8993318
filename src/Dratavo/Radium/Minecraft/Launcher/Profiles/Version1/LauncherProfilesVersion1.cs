using Dratavo.Common.Base;
using Dratavo.Radium.Utilities;

using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.Radium.Minecraft.Launcher.Profiles.Version1
{
    /// <summary>
    /// Root object of a version 1 profiles file. Both dictionaries start empty so a new file
    /// serializes with empty objects rather than nulls.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LauncherProfilesVersion1 : ILauncherProfiles
    {
        /// <summary>
        /// Constructs a new version 1 minecraft profile object.
        /// </summary>
        public LauncherProfilesVersion1()
        {
            // A file that omits these keys leaves the empty dictionaries in place, so callers can
            // enumerate them without a null check.
            this.Profiles = new Dictionary<string, LauncherProfileVersion1>();
            AuthenticationDatabase = new Dictionary<string, AuthenticationRecord_v1>();
        }

        /// <summary>
        /// The dictionary of minecraft profiles held in this profiles file
        /// </summary>
        [JsonProperty(PropertyName = "profiles")]
        public Dictionary<string, LauncherProfileVersion1> Profiles { get; set; }

        /// <summary>
        /// The GUID of the currently selected user in the user dropdown (Not authentication database record for Migration users)
        /// </summary>
        [JsonProperty(PropertyName = "selectedProfile")]
        public string SelectedProfile { get; set; }

        /// <summary>
        /// ClientToken required by authenticate payload
        /// </summary>
        [JsonProperty(PropertyName = "clientToken")]
        public string ClientToken { get; set; }

        /// <summary>
        /// The dictonary of user accounts compatible with mojang auth servers
        /// </summary>
        [JsonProperty(PropertyName = "authenticationDatabase")]
        public Dictionary<string, AuthenticationRecord_v1> AuthenticationDatabase { get; set; }

        /// <summary>
        /// The identities alias used for migration username instead of email if user selects it
        /// </summary>
        [JsonProperty(PropertyName = "selectedUser")]
        public string SelectedUser { get; set; }

        /// <summary>
        /// LauncherVersion class containg max format version supported and UI flags 
        /// </summary>
        [JsonProperty(PropertyName = "launcherVersion")]
        public LauncherVersion LauncherVersion { get; set; }
    }

    /// <summary>
    /// One entry in the authentication database, keyed in the parent dictionary by a string id.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AuthenticationRecord_v1
    {
        /// <summary>
        /// Mojang associated email address or the mannual username
        /// </summary>
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Access Token
        /// </summary>
        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Account GUID from Minecraft services
        /// </summary>
        [JsonProperty(PropertyName = "userid")]
        public string UserId { get; set; }

        /// <summary>
        /// Account UUID of game profile
        /// </summary>
        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// Minecraft user name (Email/Handle if Mojang, & Manual username if Migration)
        /// </summary>
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Window size stored as strings in the JSON, but each setter normalizes the value to a whole
    /// number no larger than 9999.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ResolutionVersion1 : BaseClass
    {
        /// <summary>
        /// Both fields stay null until their setters run, so a resolution with no width or height
        /// keys reads back null.
        /// </summary>
        private string _height;
        private string _width;

        /// <summary>
        /// Width in pixels
        /// </summary>
        [JsonProperty(PropertyName = "width")]
        public string Width
        {
            get
            {
                return _width;
            }
            set
            {
                int width;
                // Null, empty or non-numeric input, such as "abc" or "1024px", falls back to 1024.
                if (!int.TryParse(value, out width))
                {
                    width = 1024;
                }
                // Only the upper bound is enforced: "12000" becomes "9999", while "-5" or "0" are
                // kept as they are.
                if (width > 9999)
                {
                    width = 9999;
                }
                // Stores the parsed form, so "0800" is written back as "800".
                _width = width.ToString();
            }
        }

        /// <summary>
        /// Height in pixels
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public string Height
        {
            get
            {
                return _height;
            }
            set
            {
                int height;
                // Non-numeric or null input falls back to 768, the height paired with the 1024
                // default width.
                if (!int.TryParse(value, out height))
                {
                    height = 768;
                }
                // As with width, only values above 9999 are clamped; negative values pass through.
                if (height > 9999)
                {
                    height = 9999;
                }
                _height = height.ToString();
            }
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class LauncherProfileVersion1
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "gameDir")]
        public string GameDir { get; set; }

        /// <summary>
        /// The version ID of the build to use when launching the game
        /// </summary>
        [JsonProperty(PropertyName = "lastVersionId")]
        public string LastVersionId { get; set; }

        [JsonProperty(PropertyName = "javaDir")]
        public string JavaDir { get; set; }

        [JsonProperty(PropertyName = "javaArgs")]
        public string JavaArgs { get; set; }

        [JsonProperty(PropertyName = "resolution")]
        public ResolutionVersion1 Resolution { get; set; }

        /// <summary>
        /// Left null when the file has no such key, since the constructor does not initialize it.
        /// </summary>
        [JsonProperty(PropertyName = "allowedReleaseTypes")]
        public List<string> AllowedReleaseTypes { get; set; }

        /// <summary>
        /// The player profile that was last used with this client
        /// </summary>
        [JsonProperty(PropertyName = "playerUUID")]
        public string PlayerUuid { get; set; }

        [JsonProperty(PropertyName = "launcherVisibilityOnGameClose")]
        public string LauncherVisibilityOnGameClose { get; set; }
    }
}
