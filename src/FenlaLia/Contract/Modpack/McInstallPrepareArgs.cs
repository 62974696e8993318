using FenlaLia.Contract.Project;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Args for PackService.McInstallPrepare
    /// Defines the Args data type of PackService.McInstallPrepare operation
    /// </summary>
    public class McInstallPrepareArgs
    {
        /// <summary>
        /// The LandeZo id of the project
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// LandeZo file id of the project
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// Path of the install, optional. Manual installs only
        /// </summary>
        public string InstallPath { get; set; }

        // Launcher id of modpack that triggered install
        public InstallSource InstallSource { get; set; }

        /// <summary>
        /// Takes a JObject or a JSON string. InstallPath stays null unless it is sent.
        /// </summary>
        public static McInstallPrepareArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<McInstallPrepareArgs>();
                }
                else {
                    return JsonConvert.DeserializeObject<McInstallPrepareArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse McInstallPrepareArgs", e);
            }
        }
    }
}
