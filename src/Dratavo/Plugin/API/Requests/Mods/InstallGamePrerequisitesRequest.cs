/*
 * Holds an instance guid and a typed GameId enum value for installing game prerequisites.
 */
using Dratavo.Domain.Games;

using System;

namespace Dratavo.Plugin.API.Requests.Mods;

internal class InstallGamePrerequisitesRequest : ApiRequestBase
{
    internal InstallGamePrerequisitesRequest(string guid, GameId gameId, Action<object> callback)
        : base(callback)
    {
        Guid = guid;
        GameId = gameId;
    }

    public string Guid { get; }
    public GameId GameId { get; }
}
