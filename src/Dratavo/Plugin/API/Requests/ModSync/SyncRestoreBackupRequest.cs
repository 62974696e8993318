/*
 * Carries the game instance Guid used to apply a sync snapshot, along with a computer Guid string
 * and the callback.
 */
using System;
using Dratavo.Domain.Games;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncRestoreBackupRequest : ApiRequestBase
    {
        internal SyncRestoreBackupRequest(string guid, string computerGuid, Action<object> callback) : base(callback)
        {
            Guid = guid;
            ComputerGuid = computerGuid;
        }

        public string Guid { get; }

        public string ComputerGuid { get; }
    }
}
