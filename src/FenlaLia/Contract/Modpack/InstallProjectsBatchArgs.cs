using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Arguments for modpack install projects batch
    /// </summary>
    public class InstallProjectsBatchArgs
    {
        /// <summary>
        /// The modpack instance that receives the batch.
        /// </summary>
        public string ModpackId { get; set; }

        /// <summary>
        /// OperationId to track the operation
        /// </summary>
        public string OperationId { get; set; }

        #region Project File Info

        /// <summary>
        /// One file entry in the batch. A missing bool in the JSON gives false, so unless it is
        /// sent a file is neither locked nor required.
        /// </summary>
        public class ProjectFileInfo
        {
            /// <summary>
            /// Project id of the project file
            /// </summary>
            public int ProjectId { get; set; }

            /// <summary>
            /// Id of the file released by the project
            /// </summary>
            public int FileId { get; set; }

            /// <summary>
            /// Don't allow updates
            /// </summary>
            public bool IsLocked { get; set; }

            /// <summary>
            /// Whether this file is required; an omitted value means false.
            /// </summary>
            public bool Required { get; set; }
        }
        #endregion

        /// <summary>
        /// Batch of files to install
        /// </summary>
        public ProjectFileInfo[] Files { get; set; }

        /// <summary>
        /// Takes a JObject or a JSON string. Files stays null when the JSON has no "files" entry.
        /// </summary>
        public static InstallProjectsBatchArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<InstallProjectsBatchArgs>();
                } else {
                    return JsonConvert.DeserializeObject<InstallProjectsBatchArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse InstallProjectsBatchArgs", e);
            }
        }
    }
}
