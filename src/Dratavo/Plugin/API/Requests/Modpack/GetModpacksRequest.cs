/*
 * Modpack MediatR request carrying an integer game ID and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class GetModpacksRequest : ApiRequestBase
    {
        public int GameId { get; }

        internal GetModpacksRequest(int gameId, Action<object> callback)
            : base(callback)
        {
            GameId = gameId;
        }
    }
}
