/*
 * Holds the id of the game instance whose addons should all be updated.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Mods;

internal class UpdateAllAddonsRequest : ApiRequestBase
{
    internal UpdateAllAddonsRequest(string gameInstanceID, Action<object> callback) : base(callback)
    {
        GameInstanceID = gameInstanceID;
    }

    public string GameInstanceID { get; }
}
