/*
 * Holds a fingerprint lookup result: whether the server's cache was built, plus lists of exact and
 * partial FingerprintMatch entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods.Fingerprint
{
    public class FingerprintMatchResult 
    {
        /// <summary>
        /// A missing key leaves this false, the bool default, so an absent flag reads the same as
        /// not built.
        /// </summary>
        [JsonProperty("isCacheBuilt", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsCacheBuilt { get; set; }

        [JsonProperty("exactMatches", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<FingerprintMatch> ExactMatches { get; set; }

        [JsonProperty("partialMatches", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<FingerprintMatch> PartialMatches { get; set; }
    }
}
