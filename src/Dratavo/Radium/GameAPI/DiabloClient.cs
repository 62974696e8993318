namespace Dratavo.Radium.GameAPI
{
    using System;
    using System.Linq;
    using Dratavo.Logging;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Diablo web service client.
    /// </summary>
    public class DiabloClient : BattleNetClient
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="DiabloClient"/> class.
        /// </summary>
        /// <param name="region">The region.</param>
        public DiabloClient(string region)
            : base(region)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the avatar for a character.
        /// </summary>
        /// <param name="battleTag">The Battle.net tag.</param>
        /// <param name="name">The character name.</param>
        /// <returns>The avatar URL.</returns>
        public string GetAvatar(string battleTag, string name)
        {
            try
            {
                // The '#' in a tag is replaced because the profile path uses "name-1234" form,
                // e.g. "Foo#1234" becomes "foo-1234". A null tag throws and returns null through
                // the catch.
                battleTag = battleTag.ToLowerInvariant().Replace('#', '-');
                var url = string.Format("http://{0}/api/d3/profile/{1}/", this.Domain, battleTag);
                var html = this.GetWebData(url);
                if (html == null)
                {
                    return null;
                }

                // A non-JSON body throws and is handled by the catch.
                var profile = JObject.Parse(html);
                if (profile == null)
                {
                    return null;
                }

                var heroes = profile["heroes"];
                // The match is exact and case-sensitive. A profile without "heroes", or a hero
                // without "name", throws and yields null.
                var hero = heroes.Children().FirstOrDefault(p => p["name"].ToString() == name);
                if (hero == null)
                {
                    return null;
                }

                // The portrait URL is built from the hero's class and gender values as they appear
                // in the response.
                return string.Format("http://media.blizzard.com/d3/icons/portraits/64/{0}_{1}.png", hero["class"], hero["gender"]);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the character profile page.
        /// </summary>
        /// <param name="battleTag">The battle tag.</param>
        /// <returns>The character profile page.</returns>
        public string GetCharacterPage(string battleTag)
        {
            try
            {
                var characterPageFormat = "http://{0}/d3/en/profile/{1}";
                // The null check comes before the Replace call so a missing tag returns null
                // without logging an error.
                if (battleTag == null)
                {
                    return null;
                }

                characterPageFormat = string.Format(
                    characterPageFormat, 
                    this.Domain, 
                    Uri.EscapeDataString(battleTag.Replace('#', '-')));

                return characterPageFormat;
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
