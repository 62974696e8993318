/*
 * Mod sync MediatR request carrying a single Guid string with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncLeaveGroupRequest :
        ApiRequestBase
    {
        public string Guid { get; }

        internal SyncLeaveGroupRequest(string guid, Action<object> callback)
            : base(callback)
        {
            Guid = guid;
        }
    }
}
