/*
 * Request asking for the game instances that belong to one game, identified by the integer GameId,
 * plus a callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.GameInstance
{
    internal class GetGameInstancesByGameRequest : ApiRequestBase
    {
        internal GetGameInstancesByGameRequest(int gameId, Action<object> callback) : base(callback)
        {
            GameId = gameId;
        }

        public int GameId { get; }
    }
}
