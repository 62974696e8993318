namespace Dratavo.Radium.GameAPI
{
    using System;
    using System.Collections.Generic;
    using Dratavo.Common.Extensions;
    using Dratavo.Logging;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Service client for World of Warcraft API access.
    /// </summary>
    /// <remarks>
    /// See http://blizzard.github.io/api-wow-docs/ for more information.
    /// </remarks>
    public class WoWClient : BattleNetClient
    {
        #region Fields

        /// <summary>
        /// The pool of values from which one is picked at random
        /// for the request options of each client.
        /// </summary>
        private static readonly string[] Shards =
        {
            "te-wecdn.worldofwarcraft.com",
            "twn.battle.net",
            "eu.battle.net",
            "kr.battle.net",
            "iran.battle.net",
            "usw.api.battle.net",
        };

        /// <summary>
        /// The race descriptions.
        /// </summary>
        private static readonly Dictionary<int, string> RaceDescriptions = new Dictionary<int, string>
        {
            { 1, "Human" },
            { 2, "Orc" },
            { 3, "Dwarf" },
            { 4, "Night Elf" },
            { 5, "Undead" },
            { 6, "Tauren" },
            { 7, "Gnome" },
            { 8, "Troll" },
            { 9, "Goblin" },
            { 10, "Blood Elf" },
            { 11, "Draenei" },
            { 22, "Worgen" },
            { 24, "Pandaren" },
            { 25, "Pandaren" },
            { 26, "Pandaren" },
        };

        /// <summary>
        /// The class descriptions.
        /// </summary>
        private static readonly Dictionary<int, string> ClassDescriptions = new Dictionary<int, string>
        {
            { 1, "Warrior" },
            { 2, "Paladin" },
            { 3, "Hunter" },
            { 4, "Rogue" },
            { 5, "Priest" },
            { 6, "Death Knight" },
            { 7, "Shaman" },
            { 8, "Mage" },
            { 9, "Warlock" },
            { 10, "Monk" },
            { 11, "Druid" },
            { 12, "Demon Hunter" },
        };

        /// <summary>
        /// API version to use for requests.
        /// </summary>
        private readonly string apiVersion;

        /// <summary>
        /// Avatar host name.
        /// </summary>
        private readonly string avatarHome;
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="WoWClient"/> class.
        /// </summary>
        /// <param name="region">The region.</param>
        public WoWClient(string region)
            : base(region)
        {
            // One entry is picked per client instance, so requests from the same client always
            // carry the same options prefix.
            this.apiVersion = string.Concat(
                "apikey=",
                Shards[RandomEx.GetThreadRandom().Next(Shards.Length)]);

            this.avatarHome = string.Format("http://{0}.battle.net/static-render/", this.RegionCode);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the character URI.
        /// </summary>
        /// <param name="realm">The realm.</param>
        /// <param name="name">The name.</param>
        /// <returns>The URI.</returns>
        public string GetCharacterUri(string realm, string name)
        {
            try
            {
                // Realm spaces become hyphens before escaping, e.g. realm "Argent Dawn" and name
                // "Bob" give "argent-dawn/Bob". A null realm or name throws here, so the method
                // logs the error and returns null.
                return Uri.EscapeDataString(realm.ToLowerInvariant().Replace(" ", "-")) +
                    '/' + Uri.EscapeDataString(name);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the character profile.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="fields">The fields.</param>
        /// <returns>The character profile.</returns>
        public JObject GetCharacterProfile(string uri, params string[] fields)
        {
            try
            {
                // The options string always starts with the per-client prefix, and fields are
                // appended only when at least one is given.
                var options = this.apiVersion;
                if (fields != null && fields.Length > 0)
                {
                    options += "&fields=" + string.Join(",", fields);
                }

                // uri is inserted as is, so it is expected to be the already escaped "realm/name"
                // string from GetCharacterUri.
                var requestUri = string.Format("http://{0}/wow/character//{1}?locale=en_US&{2}", this.ApiDomain, uri, options);

                var responseData = this.GetWebData(requestUri);
                // GetWebData returns null after a failure such as a 404, and that is passed on as
                // a null profile.
                if (responseData == null)
                {
                    return null;
                }

                // A response that is not valid JSON throws, so the catch logs it and returns null.
                return JObject.Parse(responseData);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the avatar.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The avatar.</returns>
        public string GetAvatar(JObject profile)
        {
            if (profile == null)
            {
                return null;
            }

            try
            {
                // A profile without "thumbnail" throws a null reference here and yields null
                // through the catch.
                return this.avatarHome + profile.Value<string>("thumbnail").Replace("avatar.jpg", "profilemain.jpg") + "?" + this.GetAssetPath(profile).Replace("avatar.jpg", "-");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The thumbnail.</returns>
        public string GetThumbnail(JObject profile)
        {
            if (profile == null)
            {
                return null;
            }

            try
            {
                // A missing "thumbnail" is concatenated as an empty string, so the result is still
                // a URL.
                return this.avatarHome + profile["thumbnail"] + "?" + this.GetAssetPath(profile);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the asset path.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The asset path.</returns>
        private string GetAssetPath(JObject profile)
        {
            // For example, race 4 and gender 1 give "-4-1.jpg"; missing tokens become empty,
            // giving "--.jpg".
            return string.Format("-{0}-{1}.jpg", profile["race"], profile["gender"]);
        }

        /// <summary>
        /// Gets a player description.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The player description.</returns>
        public string GetDescription(JObject profile)
        {
            if (profile == null)
            {
                return null;
            }

            try
            {
                // A missing level, race or class, or an id absent from the lookup tables, throws
                // and makes the method return null.
                var level = profile.Value<int>("level");
                var raceDescription = profile.Value<int>("race");
                var clazz = profile.Value<int>("class");

                // Race ids 24, 25 and 26 all map to "Pandaren", so different ids can give the same
                // text.
                return string.Format("Level {0} {1} {2}", level, RaceDescriptions[raceDescription], ClassDescriptions[clazz]);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the name of the guild.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The guild name.</returns>
        public string GetGuildName(JObject profile)
        {
            if (profile == null)
            {
                return null;
            }

            try
            {
                var guild = profile["guild"];
                // A character with no guild returns null and is not treated as an error.
                return guild == null ? null : guild.Value<string>("name");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the average item level.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The item level.</returns>
        public int GetAverageItemLevel(JObject profile)
        {
            if (profile == null)
            {
                return 0;
            }

            try
            {
                var items = profile["items"];
                // A profile fetched without the "items" field returns 0, the same value as a
                // failure.
                return items == null ? 0 : items.Value<int>("averageItemLevel");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Gets the character page.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="region">The region.</param>
        /// <returns>The character page URL.</returns>
        public string GetCharacterPage(string name, string region)
        {
            if (name == null || region == null)
            {
                return null;
            }

            try
            {
                // The region is escaped as a path segment; the host still comes from the client's
                // own region.
                region = Uri.EscapeDataString(region);
                name = Uri.EscapeDataString(name);
                return string.Format("http://{0}/wow/en/character/{1}/{2}", this.Domain, region, name);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        #endregion
    }
}
