/*
 * Mod sync MediatR request carrying an integer game ID alongside the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncGetGroupsRequest :
        ApiRequestBase
    {
        public int GameID { get; }

        internal SyncGetGroupsRequest(int gameID, Action<object> callback)
            : base(callback)
        {
            GameID = gameID;
        }
    }
}
