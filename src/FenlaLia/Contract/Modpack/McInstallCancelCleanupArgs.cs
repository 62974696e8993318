using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Args for PackService.McInstallCancelCleanup
    /// Defines the Args data type of PackService.McInstallCancelCleanup operation
    /// </summary>
    public class McInstallCancelCleanupArgs
    {
        /// <summary>
        /// Id of the modpack instance to clean up
        /// </summary>
        public string InstanceId { get; set; }
        /// <summary>
        /// Takes a JObject or a JSON string, and wraps any failure in an exception naming this
        /// type.
        /// </summary>
        public static McInstallCancelCleanupArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<McInstallCancelCleanupArgs>();
                } else {
                    return JsonConvert.DeserializeObject<McInstallCancelCleanupArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse McInstallCancelCleanupArgs", e);
            }
        }
    }
}
