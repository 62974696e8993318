using System;
using Dratavo.Domain.Modpacks;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    /// <summary>
    /// Updates a modpack to a given file, either in place or as an additional instance.
    /// </summary>
    internal class UpdateModpackRequest : ApiRequestBase
    {
        internal UpdateModpackRequest(string modpackId, int fileId, bool asNewInstance, bool backupInstance, Action<object> callback) : base(callback)
        {
            ModpackId = modpackId;
            FileId = fileId;
            AsNewInstance = asNewInstance;
            BackupInstance = backupInstance;
        }

        /// <summary>
        /// Id of the modpack to update
        /// </summary>
        public string ModpackId { get; }

        /// <summary>
        /// File id to update to
        /// </summary>
        public int FileId { get; }

        /// <summary>
        /// Installs the update as an additional instance instead of updating the existing instance.
        /// </summary>
        public bool AsNewInstance { get; }

        /// <summary>
        /// Applies only to when <see cref="AsNewInstance"/> is set to `false`.
        /// Backups up the modpack instance before updating/applying changes.
        /// </summary>
        public bool BackupInstance { get; }
    }
}
