/*
 * Wraps an untyped launch payload that its handler parses with
 * LaunchMinecraftInstanceRequest.FromJson.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
    internal class MinecraftTaskLaunchInstanceRequest : ApiRequestBase
    {
        internal MinecraftTaskLaunchInstanceRequest(object dataObj, Action<object> callback) : base(callback)
        {
            DataObj = dataObj;
        }

        public object DataObj { get; }
    }
}
