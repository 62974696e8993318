/*
 * Carries the instance Guid string that the crash-log handler passes to the Minecraft app service,
 * plus the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
    internal class MinecraftGetInstanceCrashlogRequest : ApiRequestBase
    {
        internal MinecraftGetInstanceCrashlogRequest(string guid, Action<object> callback) : base(callback)
        {
            Guid = guid;
        }

        public string Guid { get; }
    }
}
