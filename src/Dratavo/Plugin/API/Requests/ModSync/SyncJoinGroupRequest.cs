/*
 * Mod sync MediatR request carrying a Guid string, an integer group ID and a flag for applying a
 * snapshot, with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncJoinGroupRequest :
        ApiRequestBase
    {
        public string Guid { get; }
        public int GroupId { get; }
        public bool ApplySnapshot { get; }

        internal SyncJoinGroupRequest(string guid, int groupId, bool applySnapshot, Action<object> callback)
            : base(callback)
        {
            Guid = guid;
            GroupId = groupId;
            ApplySnapshot = applySnapshot;
        }
    }
}
