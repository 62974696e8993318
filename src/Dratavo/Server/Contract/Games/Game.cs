/*
 * Describes one game as a Newtonsoft.Json contract, each property bound to a fixed camel-case key
 * by its JsonProperty attribute. No key is required. Null reference values are left out when
 * writing and skipped when reading, so a missing or null list or string stays null. The nested
 * lists hold files, detection hints, parsing rules and category sections, and four string
 * properties carry addon settings filters and a starting folder.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Domain.Games;

namespace Dratavo.Server.Contract.Games
{
    public class Game
    {
        /// <summary>
        /// An int cannot be null, so the null rule never drops it: it is always written, and a
        /// payload without "id" leaves it at 0.
        /// </summary>
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// Like Id, this is always written; when "dateModified" is absent it stays at DateTime's
        /// default, the minimum date.
        /// </summary>
        [JsonProperty("dateModified", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DateTime DateModified { get; set; }

        /// <summary>
        /// Readers get null here, not an empty list, when the payload lacks the key or sends null;
        /// the same holds for the three lists below.
        /// </summary>
        [JsonProperty("gameFiles", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<GameFile> GameFiles { get; set; }

        [JsonProperty("gameDetectionHints", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<GameDetectionHint> GameDetectionHints { get; set; }

        [JsonProperty("fileParsingRules", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<GameFileParsingRule> FileParsingRules { get; set; }

        [JsonProperty("categorySections", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<CategorySection> CategorySections { get; set; }

				/// <summary>
				/// The addon settings strings are kept as raw text; this class applies no filter or
				/// path logic to them.
				/// </summary>
				[JsonProperty("addonSettingsFolderFilter", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
				public string AddonSettingsFolderFilter { get; set; }

				[JsonProperty("addonSettingsStartingFolder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
				public string AddonSettingsStartingFolder { get; set; }

				[JsonProperty("addonSettingsFileFilter", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
				public string AddonSettingsFileFilter { get; set; }

				[JsonProperty("addonSettingsFileRemovalFilter", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
				public string AddonSettingsFileRemovalFilter { get; set; }

        /// <summary>
        /// A missing key reads as false, so a game sent without this flag cannot be told apart from
        /// one sent with false.
        /// </summary>
        [JsonProperty("supportsAddons", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool SupportsAddons { get; set; }
    }
}
