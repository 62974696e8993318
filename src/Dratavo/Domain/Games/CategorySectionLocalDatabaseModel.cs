/*
 * A JSON-mapped record describing a category section of a game, bound field by field through
 * Newtonsoft.Json attributes. The setters are private, but Json.NET still fills them because each
 * property carries JsonProperty, so instances come from deserialisation. Required.Default lets any
 * key be missing and NullValueHandling.Ignore skips nulls, so absent or null keys leave the CLR
 * default: 0 for the ints and null for the strings.
 */
using Newtonsoft.Json;


namespace Dratavo.Domain.Games
{
    public class CategorySectionLocalDatabaseModel
    {
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; private set; }

        [JsonProperty("gameId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int GameId { get; private set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; private set; }

        [JsonProperty("packageType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public GameSectionPackageMapPackageType PackageType { get; private set; }

        [JsonProperty("path", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; private set; }

        [JsonProperty("initialInclusionPattern", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string InitialInclusionPattern { get; private set; }

        [JsonProperty("extraIncludePattern", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ExtraIncludePattern { get; private set; }

        [JsonProperty("gameCategoryId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int GameCategoryId { get; private set; }
    }
}
