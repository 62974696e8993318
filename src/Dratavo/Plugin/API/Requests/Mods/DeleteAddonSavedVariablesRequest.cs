/*
 * Holds a game instance id and the numeric id of the addon whose saved variables should be
 * deleted.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Mods;

internal class DeleteAddonSavedVariablesRequest : ApiRequestBase
{
    internal DeleteAddonSavedVariablesRequest(string gameInstanceID, int addonID, Action<object> callback) :
        base(callback)
    {
        GameInstanceID = gameInstanceID;
        AddonID = addonID;
    }

    public string GameInstanceID { get; }
    public int AddonID { get; }
}
