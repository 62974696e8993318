/*
 * Category entry with an integer id and icon URL; Mod.PrimaryCategory picks the one whose Id
 * equals the mod's PrimaryCategoryId.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods 
{
    public class ModCategory
    {
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("iconUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string IconUrl { get; set; }
    }
}
