/*
 * Holds the guid string of the Minecraft instance whose export tree is requested.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance;

internal class MinecraftGetExportTreeRequest : ApiRequestBase
{
    internal MinecraftGetExportTreeRequest(string guid, Action<object> callback) : base(callback)
    {
        Guid = guid;
    }

    public string Guid { get; }
}
