/*
 * Holds the string id of the modpack whose export tree is requested, plus the result callback.
 */
using Dratavo.Radium.Modpacks.Models;

using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance;

internal class GetModpackExportTreeRequest : ApiRequestBase
{
    internal GetModpackExportTreeRequest(string id, Action<object> callback) : base(callback)
    {
        Id = id;
    }

    public string Id { get; }
}
