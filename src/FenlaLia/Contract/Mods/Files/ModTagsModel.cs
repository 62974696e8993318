/*
 * A category and an array of tags, filled by JSON deserialization through private setters.
 */
using Newtonsoft.Json;

namespace FenlaLia.Contract.Mods.Files
{
    public class ModTagsModel
    {
        [JsonProperty]
        public string Category { get; private set; }

        [JsonProperty]
        public string[] Tags { get; private set; }
    }
}
