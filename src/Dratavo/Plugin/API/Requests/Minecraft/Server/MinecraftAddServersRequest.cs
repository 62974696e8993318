/*
 * Defines three requests for Minecraft server entries: adding untyped server objects, deleting
 * them by string IDs, and listing them. The arrays are stored as the same references the caller
 * passed, so later changes to them show through.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.Server
{
    // Requests related to Minecraft server configuration.
    internal class MinecraftAddServersRequest : ApiRequestBase
    {
        internal MinecraftAddServersRequest(object[] servers, Action<object> callback) : base(callback)
        {
            Servers = servers;
        }

        public object[] Servers { get; }
    }

    internal class MinecraftDeleteServersRequest : ApiRequestBase
    {
        internal MinecraftDeleteServersRequest(string[] ids, Action<object> callback) : base(callback)
        {
            Ids = ids;
        }

        public string[] Ids { get; }
    }

    internal class MinecraftGetServersRequest : ApiRequestBase
    {
        internal MinecraftGetServersRequest(Action<object> callback) : base(callback)
        {
        }
    }
}
