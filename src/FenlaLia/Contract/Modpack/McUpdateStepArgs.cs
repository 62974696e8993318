using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Args for PackService.McUpdateStep
    /// Defines the Args data type of PackService.McUpdateStep operation
    /// </summary>
    public class McUpdateStepArgs
    {
        /// <summary>
        /// Instance identifier
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// id used for tracking operations. forwarded to zip as well.
        /// </summary>
        public string OperationId { get; set; }

        /// <summary>
        /// the id of the modpack version to update to
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// Whether to back up the instance before this update step runs; false when not sent.
        /// </summary>
        public bool BackupInstance { get; set; }

        /// <summary>
        /// Takes a JObject or a JSON string, and wraps any failure in an exception naming this
        /// type.
        /// </summary>
        public static McUpdateStepArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<McUpdateStepArgs>();
                }
                else {
                    return JsonConvert.DeserializeObject<McUpdateStepArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse McUpdateStepArgs", e);
            }
        }
    }
}
