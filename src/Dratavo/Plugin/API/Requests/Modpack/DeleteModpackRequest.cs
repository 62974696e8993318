/*
 * Immutable request that names the modpack to delete and states whether its backups are deleted
 * too. It also holds an optional operation id and the result callback.
 */
using System;
using Dratavo.Plugin.API.Requests;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    class DeleteModpackRequest : ApiRequestBase
    {
        /// <summary>
        /// The operation id is null when the caller does not supply one.
        /// </summary>
        internal DeleteModpackRequest(string modpackId, bool deleteBackups, Action<object> callback, string operationId = null) : base(callback)
        {
            this.ModpackId = modpackId;
            this.DeleteBackups = deleteBackups;
            this.OperationId = operationId;

        }

        public string ModpackId { get; }
        public bool DeleteBackups { get; }
        public string OperationId { get; }
    }
}
