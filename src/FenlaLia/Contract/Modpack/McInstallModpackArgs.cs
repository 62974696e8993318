using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Arguments for installing a modpack, can either pass a path or mod file id
    /// </summary>
    public class McInstallModpackArgs
    {
        /// <summary>
        /// the id of the instance
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// id used for tracking operations. forwarded to zip as well.
        /// </summary>
        public string OperationId { get; set; }

        /// <summary>
        /// the id of the modpack to install
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// the id of the modpack version to install
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// Takes a JObject or a JSON string. Missing ids come through as 0 rather than failing, so
        /// callers must check them themselves.
        /// </summary>
        public static McInstallModpackArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<McInstallModpackArgs>();
                }
                else {
                    return JsonConvert.DeserializeObject<McInstallModpackArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse McInstallModpackArgs", e);
            }
        }
    }
}
