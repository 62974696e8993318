/*
 * JSON model of a game version: its value, name and type id. The setters are private, so values
 * come from Newtonsoft.Json deserialization through the JsonProperty attributes, and null JSON
 * values are ignored.
 */
using Newtonsoft.Json;
namespace Dratavo.Radium.Addons
{
    public class SortableGameVersionLocalDatabaseModel
    {
        [JsonProperty("gameVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string GameVersion { get; private set; }

        [JsonProperty("gameVersionName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string GameVersionName { get; private set; }

        [JsonProperty("gameVersionTypeId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int GameVersionTypeId { get; private set; }
    }
}
