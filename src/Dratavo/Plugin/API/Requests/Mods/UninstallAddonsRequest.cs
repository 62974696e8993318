/*
 * Holds a game instance id and an array of installed mod id strings to remove. The array is stored
 * as passed, without being copied here.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Mods;

internal class UninstallAddonsRequest : ApiRequestBase
{
    internal UninstallAddonsRequest(string gameInstanceId, string[] installedModsIDs, Action<object> callback)
        : base(callback)
    {
        GameInstanceID = gameInstanceId;
        InstalledModsIDs = installedModsIDs;
    }

    public string GameInstanceID { get; }
    public string[] InstalledModsIDs { get; }
}
