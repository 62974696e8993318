/*
 * Immutable request that carries a game id and an id for an export tree lookup, along with the
 * callback that receives the answer.
 */
using System;
using Dratavo.Plugin.API.Requests;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
    class GetModpackExportTreeRequest : ApiRequestBase
    {
        internal GetModpackExportTreeRequest(int gameId, string id, Action<object> callback) : base(callback)
        {
            this.GameId = gameId;
            this.Id = id;
        }

        public int GameId { get; }
        public string Id { get; }
    }
}
