/*
 * Modpack MediatR request carrying integer game and project IDs with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class GetModpacksByProjectIdRequest :
        ApiRequestBase
    {
        public int GameId { get; }
        public int ProjectId { get; }

        internal GetModpacksByProjectIdRequest(int gameId, int projectId, Action<object> callback)
            : base(callback)
        {
            GameId = gameId;
            ProjectId = projectId;
        }
    }
}
