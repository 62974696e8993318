/*
 * Project MediatR request carrying a game instance ID string and integer mod and file IDs,
 * together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class UpdateModRequest :
        ApiRequestBase
    {
        public string GameInstanceID { get; }
        public int ModID { get; }
        public int FileID { get; }
        public object Extra { get; }

        internal UpdateModRequest(string gameInstanceId, int modID, int fileID, Action<object> callback)
            : base(callback)
        {
            GameInstanceID = gameInstanceId;
            ModID = modID;
            FileID = fileID;
        }
    }
}
