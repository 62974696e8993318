/*
 * Request with no data of its own; it only passes the caller's callback to the base request.
 */
using System;
using Dratavo.Plugin.API.Handlers;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Requests.Minecraft.Launcher
{
    internal class MinecraftStartInstallingLauncherRequest : ApiRequestBase
    {
        internal MinecraftStartInstallingLauncherRequest(Action<object> callback) : base(callback)
        {
        }
    }
}
