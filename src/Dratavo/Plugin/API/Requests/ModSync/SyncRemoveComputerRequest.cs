/*
 * Mod sync MediatR request carrying two GUID strings, one of them naming a computer, alongside the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncRemoveComputerRequest :
        ApiRequestBase
    {
        public string Guid { get; }
        public string ComputerGuid { get; }

        internal SyncRemoveComputerRequest(string guid, string computerGuid, Action<object> callback)
            : base(callback)
        {
            Guid = guid;
            ComputerGuid = computerGuid;
        }
    }
}
