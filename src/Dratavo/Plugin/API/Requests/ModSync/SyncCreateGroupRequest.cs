/*
 * Mod sync MediatR request carrying a Guid string and a group Name, plus the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncCreateGroupRequest : ApiRequestBase
    {
        public string Guid { get; }
        public string Name { get; }

        internal SyncCreateGroupRequest(string guid, string name, Action<object> callback)
            : base(callback)
        {
            Guid = guid;
            Name = name;
        }
    }
}
