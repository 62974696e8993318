/*
 * Carries an instance Guid and an untyped crash-log payload; the handler parses the payload with
 * SubmitMinecraftInstanceCrashlogRequest.FromJson and passes both to the Minecraft app service.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
    internal class MinecraftTaskSubmitInstanceCrashlogRequest : ApiRequestBase
    {
        internal MinecraftTaskSubmitInstanceCrashlogRequest(string guid, object crashLogsData, Action<object> callback) : base(callback)
        {
            Guid = guid;
            CrashLogsData = crashLogsData;
        }

        public string Guid { get; }

        public object CrashLogsData { get; }
    }
}
