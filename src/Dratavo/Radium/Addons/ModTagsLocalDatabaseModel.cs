/*
 * JSON pair of a category name and its tag strings, both settable.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
    public class ModTagsLocalDatabaseModel
    {
        [JsonProperty( "category" )]
        public string Category { get; set; }

        [JsonProperty( "tags" )]
        public string[] Tags { get; set; }
    }
}
