/*
 * Holds a game instance id, an addon id and an untyped properties object. The object is stored as
 * given, with no parsing or checking in this class.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Mods;

internal class UpdateInstalledAddonPropertiesRequest : ApiRequestBase
{
    internal UpdateInstalledAddonPropertiesRequest(string gameInstanceID, int addonID, object properties, Action<object> callback)
        : base(callback)
    {
        GameInstanceID = gameInstanceID;
        AddonID = addonID;
        Properties = properties;
    }

    public string GameInstanceID { get; }
    public int AddonID { get; }
    public object Properties { get; }
}
