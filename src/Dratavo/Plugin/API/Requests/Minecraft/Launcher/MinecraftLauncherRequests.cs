/*
 * Defines seven requests for the Minecraft launcher: changing or validating its location, getting
 * the default location, the install state and the launcher types, installing it, and handling its
 * processes. Each stores its arguments in get-only properties and hands the callback to
 * ApiRequestBase. Three of them take no arguments besides the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.Launcher
{
    internal class MinecraftChangeLocationRequest : ApiRequestBase
    {
        internal MinecraftChangeLocationRequest(string targetFolder, Action<object> callback) : base(callback)
        {
            TargetFolder = targetFolder;
        }

        public string TargetFolder { get; }
    }

    internal class MinecraftGetDefaultLocationRequest : ApiRequestBase
    {
        internal MinecraftGetDefaultLocationRequest(Action<object> callback) : base(callback)
        {
        }
    }

    internal class MinecraftGetInstallStateRequest : ApiRequestBase
    {
        internal MinecraftGetInstallStateRequest(Action<object> callback) : base(callback)
        {
        }
    }

    internal class MinecraftGetLauncherTypesRequest : ApiRequestBase
    {
        internal MinecraftGetLauncherTypesRequest(Action<object> callback) : base(callback)
        {
        }
    }

    /// <summary>
    /// OperationId is a string supplied by the caller and carried into the install; its format is
    /// not checked here.
    /// </summary>
    internal class MinecraftInstallLauncherRequest : ApiRequestBase
    {
        internal MinecraftInstallLauncherRequest(string operationId, Action<object> callback) : base(callback)
        {
            OperationId = operationId;
        }

        public string OperationId { get; }
    }

    internal class MinecraftIsValidLocationRequest : ApiRequestBase
    {
        internal MinecraftIsValidLocationRequest(string targetFolder, Action<object> callback) : base(callback)
        {
            TargetFolder = targetFolder;
        }

        public string TargetFolder { get; }
    }

    /// <summary>
    /// A single Terminate flag is the only input besides the callback.
    /// </summary>
    internal class MinecraftLauncherProcessesRequest : ApiRequestBase
    {
        internal MinecraftLauncherProcessesRequest(bool terminate, Action<object> callback) : base(callback)
        {
            Terminate = terminate;
        }

        public bool Terminate { get; }
    }
}
