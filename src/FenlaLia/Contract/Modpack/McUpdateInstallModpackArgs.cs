using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Arguments for PackService.McUpdateInstallModpack
    /// Defines the Args data type of PackService.McUpdateInstallModpack operation
    /// </summary>
    public class McUpdateInstallModpackArgs
    {
        /// <summary>
        /// Modpack instance id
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
        /// State of one file already in the pack, used when working out the update.
        /// </summary>
        public class InstalledPackFile
        {
            public int ProjectId { get; set; }
            public int FileId { get; set; }
            /// <summary>
            /// Whether the file is currently enabled in the installed pack.
            /// </summary>
            public bool IsEnabled { get; set; }
        }

        /// <summary>
        /// All the installed project ids to determine installed state and addon version for default installs
        /// </summary>
        public InstalledPackFile[] InstalledPackFiles { get; set; }

        /// <summary>
        /// All the installed project ids to determine installed state and addon version for default installs
        /// </summary>
        public int[] InstalledProjectIds { get; set; }

        /// <summary>
        /// Replace Existing world folder.
        /// </summary>
        public bool ReplaceExistingWorlds { get; set; }

        /// <summary>
        /// Takes a JObject or a JSON string. Either installed list may be null when it is not sent.
        /// </summary>
        public static McUpdateInstallModpackArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<McUpdateInstallModpackArgs>();
                }
                else {
                    return JsonConvert.DeserializeObject<McUpdateInstallModpackArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse McUpdateInstallModpackArgs", e);
            }
        }
    }
}
