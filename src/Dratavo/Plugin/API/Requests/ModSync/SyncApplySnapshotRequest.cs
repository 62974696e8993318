/*
 * Mod sync MediatR request carrying one Guid string and the result callback for its outcome.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncApplySnapshotRequest :
        ApiRequestBase
    {
        public string Guid { get; }

        internal SyncApplySnapshotRequest(string guid, Action<object> callback)
            : base(callback)
        {
            Guid = guid;
        }
    }
}
