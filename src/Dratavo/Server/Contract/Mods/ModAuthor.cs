/*
 * Author entry holding a string id and a name.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods
{
    public class ModAuthor 
    {
        /// <summary>
        /// Only the key is set here, so a null id is written as null instead of being skipped.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    }
}
