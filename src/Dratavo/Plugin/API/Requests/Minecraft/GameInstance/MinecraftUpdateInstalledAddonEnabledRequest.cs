/*
 * Holds the game instance id, the numeric mod id and the target enabled state for an installed
 * addon. It also carries the callback that receives the result.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance;

internal class MinecraftUpdateInstalledAddonEnabledRequest : ApiRequestBase
{
    internal MinecraftUpdateInstalledAddonEnabledRequest(string gameInstanceID, int modID, bool enabled, Action<object> callback) : base(callback)
    {
        GameInstanceID = gameInstanceID;
        ModID = modID;
        Enabled = enabled;
    }

    public string GameInstanceID { get; }
    public int ModID { get; }
    public bool Enabled { get; }
}
