using FenlaLia.Contract.Project.Operation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Args for  PackService.McUpdateComplete
    /// Defines the Args data type of PackService.McUpdateComplete operation
    /// </summary>
    public class McUpdateCompleteArgs
    {
        /// <summary>
        /// Modpack instance id
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// Reason the update operation completed
        /// </summary>
        public OperationCompletionReason Reason { get; set; }

        /// <summary>
        /// Takes a JObject or a JSON string. A missing Reason falls back to the enum's zero value.
        /// </summary>
        public static McUpdateCompleteArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<McUpdateCompleteArgs>();
                }
                else {
                    return JsonConvert.DeserializeObject<McUpdateCompleteArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse McUpdateCompleteArgs", e);
            }
        }
    }
}
