/*
 * JSON record of a file name and its last scan time; opt-in serialization writes only these two
 * properties.
 */
using System;
using Newtonsoft.Json;
using Dratavo.AddOns;

namespace Dratavo.Radium.FileIntegrity
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FileIntegrityCheck
    {
        [JsonProperty("lastScanTime")]
        public DateTime LastScanTime { get; set; }

        [JsonProperty("filename")]
        public String Filename { get; set; }
    }
}
