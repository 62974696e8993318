/*
 * Holds one installed mod file entry. Newtonsoft.Json maps each property to the camel-case key
 * named in its attribute.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Mods
{
    internal class InstalledModFileRecord
    {
        [JsonProperty("modId")]
        public int ModId { get; set; }
        [JsonProperty("fileId")]
        public int FileId { get; set; }
        [JsonProperty("fileName")]
        public string FileName { get; set; }
        [JsonProperty("hash")]
        public string Hash { get; set; }
    }
}
