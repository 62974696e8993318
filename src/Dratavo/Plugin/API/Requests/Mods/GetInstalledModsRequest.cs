/*
 * Holds the id of the game instance whose installed mods are requested, plus the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Mods;

internal class GetInstalledModsRequest : ApiRequestBase
{
    internal GetInstalledModsRequest(string gameInstanceID, Action<object> callback)
        : base(callback)
    {
        GameInstanceID = gameInstanceID;
    }

    public string GameInstanceID { get; }
}
