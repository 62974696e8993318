/*
 * Maps one module entry of a stored addon file from JSON: a folder name, a 64-bit fingerprint and
 * a flag, all with private setters filled only by deserialization.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
    public class AddonFileModuleLocalDatabaseModel
    {
        [JsonProperty(PropertyName = "foldername", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public string Foldername { get; private set; }

        [JsonProperty(PropertyName = "fingerprint", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public long Fingerprint { get; private set; }

        /// <summary>
        /// A missing or null key leaves false.
        /// </summary>
        [JsonProperty(PropertyName = "invalidFingerprint", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public bool InvalidFingerprint { get; private set; }
    }
}
