/*
 * Request with no payload beyond the callback inherited from ApiRequestBase.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.General
{
    internal class MinecraftGetTwitchSettingsRequest : ApiRequestBase
    {
        internal MinecraftGetTwitchSettingsRequest(Action<object> callback) : base(callback)
        {
        }
    }
}
