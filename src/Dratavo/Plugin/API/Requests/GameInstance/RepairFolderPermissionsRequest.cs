/*
 * Request naming a game instance by string ID whose folder permissions are to be repaired, plus
 * the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.GameInstance
{
    internal class RepairFolderPermissionsRequest : ApiRequestBase
    {
        internal RepairFolderPermissionsRequest(string gameInstanceID, Action<object> callback) : base(callback)
        {
            GameInstanceID = gameInstanceID;
        }

        public string GameInstanceID { get; }
    }
}
