/*
 * Wraps a FingerprintMatchResult under the data key, and lets FolderFingerprint pair a folder name
 * with a list of long fingerprint values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods.Fingerprint
{
    public class FingerprintsResponse 
    {
        [JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public FingerprintMatchResult Data { get; set; }
    }

    /// <summary>
    /// Null members are left out when serialized, so an unset folder name sends only the
    /// fingerprints.
    /// </summary>
    public class FolderFingerprint {
        [JsonProperty("foldername", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Foldername { get; set; }

        [JsonProperty("fingerprints", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<long> Fingerprints { get; set; }
    }
}
