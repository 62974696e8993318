/*
 * Describes one fingerprint hit from the server: its integer id, the matched ModFile, and a list
 * of ModFile entries under latestFiles. Both reference properties stay null when their key is
 * absent or null.
 */
using Dratavo.Server.Contract.Mods.Files;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods.Fingerprint
{
    public class FingerprintMatch 
    {
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("file", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ModFile File { get; set; }

        [JsonProperty("latestFiles", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<ModFile> LatestFiles { get; set; }
    }
}
