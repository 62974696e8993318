/*
 * Mod sync MediatR request that carries one Guid string and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncSaveBackupRequest : ApiRequestBase
    {
        public string Guid { get; }

        internal SyncSaveBackupRequest(string guid, Action<object> callback)
            : base(callback)
        {
            Guid = guid;
        }
    }
}
